/*
 * Turns a polled aux level into averaged VU readings: a dispatcher timer calls ReadLevel every
 * Period milliseconds, which converts each dB reading to linear power, keeps the newest powers
 * that fit into AveragingTime and hands their mean, back in dB, to every registered callback with
 * its input type. Setting IsActive, also through SaveState and RestoreState, empties the queue.
 */
namespace Modules.VROA.AUXControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Threading;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Enums;

    /// <summary>
    /// VU meter of the aux microphone. While active it reads the level every period and hands it
    /// to the callbacks with their input type; with an averaging time, the mean power of the
    /// readings within that time. Nothing is handed on while no level has been measured.
    /// </summary>
    internal class AuxVuMeter : IVuMeter
    {
        private readonly Func<double?> m_readLevel;
        private readonly List<KeyValuePair<InputType, VuLevelChangedDelegate>> m_callbacks = new List<KeyValuePair<InputType, VuLevelChangedDelegate>>();
        /// <summary>
        /// Linear powers of the latest readings, oldest first.
        /// </summary>
        private readonly Queue<double> m_powers = new Queue<double>();
        private readonly DispatcherTimer m_timer = new DispatcherTimer();

        public AuxVuMeter(Func<double?> readLevel)
        {
            m_readLevel = readLevel;
            // DispatcherTimer raises Tick on its dispatcher's thread, so the callbacks run there.
            m_timer.Tick += (sender, e) => ReadLevel();
            Period = 100;
        }

        public int Period
        {
            get => (int)m_timer.Interval.TotalMilliseconds;
            set => m_timer.Interval = TimeSpan.FromMilliseconds(value);
        }

        public bool IsActive
        {
            get => m_timer.IsEnabled;
            set
            {
                m_timer.IsEnabled = value;
                // A restart begins a fresh average instead of mixing in readings from before the
                // pause.
                m_powers.Clear();
            }
        }

        /// <summary>
        /// In seconds, as ReadLevel multiplies it by 1000 to compare with Period in milliseconds.
        /// </summary>
        public double AveragingTime { get; set; }

        public void RegisterCallback(InputType inputType, VuLevelChangedDelegate callback)
        {
            // Duplicates are not checked: a pair added twice is called twice, and RemoveAll drops
            // both.
            m_callbacks.Add(new KeyValuePair<InputType, VuLevelChangedDelegate>(inputType, callback));
        }

        public void UnRegisterCallback(InputType inputType, VuLevelChangedDelegate callback)
        {
            m_callbacks.RemoveAll(c => c.Key == inputType && c.Value == callback);
        }

        public void UnRegisterCallback(VuLevelChangedDelegate callback)
        {
            m_callbacks.RemoveAll(c => c.Value == callback);
        }

        public void UnRegisterCallbacks()
        {
            m_callbacks.Clear();
        }

        /// <summary>Stops the meter; the state is whether it was active.</summary>
        public object SaveState()
        {
            bool wasActive = IsActive;
            IsActive = false;
            return wasActive;
        }

        public bool RestoreState(object savedState)
        {
            // Anything but a boxed bool is refused and leaves the meter unchanged.
            if (!(savedState is bool wasActive))
            {
                return false;
            }

            IsActive = wasActive;
            return true;
        }

        private void ReadLevel()
        {
            double? level = m_readLevel();
            if (level == null)
            {
                return;
            }

            m_powers.Enqueue(Math.Pow(10.0, level.Value / 10.0));
            // Example: AveragingTime 0.5 and Period 100 keep 5 readings; 0 still keeps 1, so the
            // newest level passes on as is.
            int count = Math.Max(1, (int)(AveragingTime * 1000.0 / Period));
            while (m_powers.Count > count)
            {
                m_powers.Dequeue();
            }

            // Power is averaged, not dB: -10 and -20 dB are 0.1 and 0.01, mean 0.055, about -12.6
            // dB.
            double average = 10.0 * Math.Log10(m_powers.Average());
            // Iterating a copy lets a callback register or unregister without breaking the loop.
            foreach (var callback in m_callbacks.ToArray())
            {
                callback.Value(callback.Key, average);
            }
        }
    }
}
