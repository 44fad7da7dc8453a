/*
 * Plays a set of tinnitus signals through the audiometer and keeps the channel levels in step with
 * the loudest signal. Any change to the Signals collection triggers UpdateSignals. UpdateLevels
 * sets each ear's channel level to the highest compensated signal level and gives every signal its
 * offset below that level. CalculateOffsets stores, per ear, the largest target offset over
 * transducer frequencies from 125 up to MaxFrequency. That calculation is redone, together with
 * each signal's max levels, when channel 0's output channel changes. Deactivate detaches the
 * property handler, optionally destroys the signals and mux producer, restores the stored audio
 * mode and sets channel 0's input back to 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.CoreEx;

namespace Cores.AudCore
{
    public partial class TinnitusControl : ITinnitusControl
    {
        private BaseAudiometer m_audiometer;

        private AudioMode m_audioMode;

        private bool m_isActive;

        private ObservableCollection<ITinnitusSignal> m_signals;

        private unsafe CPixAudioMux* m_muxProducer;

        /// <summary>
        /// One maximum offset per ear, indexed by (int)Earside through GetMaxOffset, so only ear
        /// values 0 and 1 are valid indexes.
        /// </summary>
        private double[] m_maxOffsets;

        private int m_maxFrequency;

        private PropertyChangedEventHandler m_signalPropertyChangeHandler;

        public unsafe TinnitusControl(BaseAudiometer audiometer)
        {
            this.m_maxOffsets = new double[2];
            // Default upper frequency bound for the offset search; setting MaxFrequency to another
            // value recalculates the offsets.
            this.m_maxFrequency = 12500;
            this.m_audiometer = audiometer;
            this.m_muxProducer = null;
            this.m_signals = new ObservableCollection<ITinnitusSignal>();
            // Subscribed for the object's whole lifetime, so adding or removing a signal always
            // runs UpdateSignals.
            this.m_signals.CollectionChanged += this.OnSignalCollectionChanged;
            GC.KeepAlive(this);
        }

        public virtual void Deactivate(bool softReset)
        {
            if (this.m_isActive)
            {
                this.m_isActive = false;
                // The handler is removed from channel 0's PropertyChanged and the field cleared,
                // so nothing is left holding it.
                if (this.m_signalPropertyChangeHandler != null)
                {
                    ISignalChannel signalChannel = this.m_audiometer.Channels[0];
                    GC.KeepAlive(this);
                    signalChannel.PropertyChanged -= this.m_signalPropertyChangeHandler;
                    this.m_signalPropertyChangeHandler = null;
                }
                // A soft reset keeps the signals and producer. A hard reset disposes each signal,
                // clears the list and releases the mux.
                if (!softReset)
                {
                    this.Destroy();
                }
                // The audio mode held in m_audioMode is written back to the audiometer before
                // channel 0's input is reset to 0.
                this.m_audiometer.AudioMode = this.m_audioMode;
                ISignalChannel signalChannel2 = this.m_audiometer.Channels[0];
                GC.KeepAlive(this);
                signalChannel2.InputChannel = 0;
                GC.KeepAlive(this);
            }
        }

        public virtual bool IsActive
        {
            get
            {
                return this.m_isActive;
            }
        }

        public virtual IList<ITinnitusSignal> Signals
        {
            get
            {
                return this.m_signals;
            }
        }

        public virtual ITinnitusSignal CreateSignal()
        {
            // Returns null while the audiometer is inactive, so callers must check for null.
            if (!this.m_audiometer.IsActive)
            {
                GC.KeepAlive(this);
                return null;
            }
            return new TinnitusSignal(this.m_audiometer, this);
        }

        public unsafe CPixAudioProducer* GetProducer()
        {
            // The mux is handed out as a plain producer pointer; it is null before creation and
            // again after Destroy.
            return (CPixAudioProducer*)this.m_muxProducer;
        }

        public virtual double GetMaxLevel(Earside earside)
        {
            // Starts at double.MaxValue so each signal can only lower it. With signals allowing 80
            // and 95 the result is 80; with no signals it stays double.MaxValue.
            double maxLevel = double.MaxValue;
            for (int i = 0; i < this.m_signals.Count; i++)
            {
                double signalMaxLevel = this.m_signals[i].GetMaxLevel(earside);
                maxLevel = ((maxLevel < signalMaxLevel) ? maxLevel : this.m_signals[i].GetMaxLevel(earside));
            }
            GC.KeepAlive(this);
            return maxLevel;
        }

        public virtual int MaxFrequency
        {
            get
            {
                return this.m_maxFrequency;
            }
            set
            {
                if (value != this.m_maxFrequency)
                {
                    this.m_maxFrequency = value;
                    this.CalculateOffsets();
                }
            }
        }

        public virtual void Update()
        {
            this.UpdateLevels(Earside.Both);
        }

        internal IList<ISignalChannel> Channels
        {
            get
            {
                IList<ISignalChannel> channels = this.m_audiometer.Channels;
                GC.KeepAlive(this);
                return channels;
            }
        }

        internal ISignalChannel SignalChannel
        {
            get
            {
                ISignalChannel signalChannel = this.m_audiometer.Channels[0];
                GC.KeepAlive(this);
                return signalChannel;
            }
        }

        internal ITransducer Transducer
        {
            get
            {
                ISignalChannel signalChannel = this.m_audiometer.Channels[0];
                GC.KeepAlive(this);
                ITransducer outputChannel = signalChannel.OutputChannel.Transducer;
                GC.KeepAlive(this);
                return outputChannel;
            }
        }

        internal double GetMaxOffset(Earside earside)
        {
            return this.m_maxOffsets[(int)earside];
        }

        internal void UpdateLevels(Earside earsdie)
        {
            // A dual-like side is split into separate Left and Right passes.
            if (earsdie.IsLikeDualSide())
            {
                this.UpdateLevels(Earside.Left);
                this.UpdateLevels(Earside.Right);
            }
            else
            {
                ISignalChannel signalChannel = this.m_audiometer.Channels[0];
                GC.KeepAlive(this);
                // Without an output channel there is nothing to level, and the signals' offsets
                // are left unchanged.
                if (signalChannel.OutputChannel == null)
                {
                    GC.KeepAlive(this);
                    return;
                }
                // The ear side's integer value selects both the channel whose level is set and the
                // offset slot in each signal.
                int index = (int)earsdie;
                // Floor of -1000; with no signals the channel level becomes -1000.
                double maxLevel = -1000.0;
                for (int i = 0; i < this.m_signals.Count; i++)
                {
                    double level = ((TinnitusSignal)this.m_signals[i]).GetCompensatedLevel(earsdie);
                    if (maxLevel < level)
                    {
                        maxLevel = level;
                    }
                }
                double value = maxLevel;
                IList<ISignalChannel> channels = this.m_audiometer.Channels;
                GC.KeepAlive(this);
                // The channel plays at the loudest signal's level, and each signal's offset is its
                // level minus that, so it is never positive. Signals at 60 and 70 give a channel
                // level of 70 with offsets -10 and 0.
                channels[index].Level = value;
                for (int j = 0; j < this.m_signals.Count; j++)
                {
                    double offset = ((TinnitusSignal)this.m_signals[j]).GetCompensatedLevel(earsdie) - value;
                    ((TinnitusSignal)this.m_signals[j]).SetExternalLevelOffset(earsdie, offset);
                }
                GC.KeepAlive(this);
            }
        }

        private void OnSignalCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            this.UpdateSignals();
        }

        private unsafe void Destroy()
        {
            // Each non-null signal is disposed before the list is cleared.
            foreach (ITinnitusSignal tinnitusSignal in this.m_signals)
            {
                if (tinnitusSignal != null)
                {
                    tinnitusSignal.Dispose();
                }
            }
            this.m_signals.Clear();
            // Releasing and then nulling the pointer keeps a second Destroy from releasing the mux
            // again.
            if (this.m_muxProducer != null)
            {
                NativeInterop.SafeRelease(this.m_muxProducer);
                this.m_muxProducer = null;
            }
            GC.KeepAlive(this);
        }

        private void CalculateOffsets()
        {
            // When the audiometer is inactive or has no output channel, the offsets keep their
            // previous values.
            if (this.m_audiometer != null && this.m_audiometer.IsActive)
            {
                ISignalChannel signalChannel = this.m_audiometer.Channels[0];
                GC.KeepAlive(this);
                if (signalChannel.OutputChannel != null)
                {
                    int minFrequency = 125;
                    int maxFrequency = this.m_maxFrequency;
                    for (int i = 0; i < 2; i++)
                    {
                        // Starts at -1000, so an ear with no transducer frequency inside [125,
                        // MaxFrequency] stores -1000.
                        double maxOffset = -1000.0;
                        for (int j = 0; j < this.Transducer.Frequencies.Count; j++)
                        {
                            int frequency = this.Transducer.Frequencies[j];
                            if (frequency >= minFrequency && frequency <= maxFrequency)
                            {
                                BaseAudiometer audiometer = this.m_audiometer;
                                // Each offset is computed for a tone in Tinnitus mode at that
                                // frequency, and the largest is kept. Offsets of 3, 7 and 5 at
                                // three frequencies give a stored maximum of 7.
                                AudioMode? audioMode = AudioMode.Tinnitus;
                                SignalType? signalType = SignalType.Tone;
                                int? targetFrequency = frequency;
                                ITransducer transducer = this.Transducer;
                                ISignalChannel signalChannel2 = this.m_audiometer.Channels[0];
                                GC.KeepAlive(this);
                                double offset = audiometer.CalculateTargetOffset(signalChannel2, (Earside)i, transducer, targetFrequency, signalType, audioMode);
                                maxOffset = ((maxOffset > offset) ? maxOffset : offset);
                            }
                        }
                        this.m_maxOffsets[i] = maxOffset;
                    }
                    return;
                }
            }
            GC.KeepAlive(this);
        }

        private void OnSignalPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (this.m_audiometer != null && this.m_audiometer.IsActive)
            {
                SuspendUpdate suspendUpdate = null;
                // Only OutputChannel changes are handled. Offsets are recalculated first, then
                // each signal's max levels, and last the levels, so UpdateLevels works from the
                // new limits.
                if (args.PropertyName == "OutputChannel")
                {
                    this.CalculateOffsets();
                    for (int i = 0; i < this.m_signals.Count; i++)
                    {
                        ((TinnitusSignal)this.m_signals[i]).UpdateMaxLevels();
                    }
                    // Levels are set under a SuspendUpdate that the finally block disposes even on
                    // the early return, so both ears' changes are applied together.
                    SuspendUpdate suspendUpdate2 = new SuspendUpdate(this.m_audiometer);
                    try
                    {
                        suspendUpdate = suspendUpdate2;
                        this.UpdateLevels(Earside.Both);
                        return;
                    }
                    finally
                    {
                        if (suspendUpdate != null)
                        {
                            suspendUpdate.Dispose();
                        }
                    }
                }
                return;
            }
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // ReleaseResources runs whether or not disposing is true.
            this.ReleaseResources();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
