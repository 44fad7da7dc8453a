/*
 * Drives a screening run over a 3x3 grid of cells, where each row holds one random ordering of
 * 1000, 4000 and a no-sound entry (0). A cursor (m_index) marks the selected cell; PresentSignal
 * writes frequency, level and presentation flags into the test view model and starts the signal
 * timer. When the timer raises StopSignal, the flags are cleared and the cursor moves on, wrapping
 * from the last cell to the first. In double-blind mode the cells are hidden, and the mode
 * switches off after the last cell's signal. Freehand mode bypasses grid selection and
 * regeneration.
 */
using Common.Interfaces.Core.Common;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Modules.VROAModule.ViewModels.Setup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Modules.VROAModule.ViewModels
{
    public class VRAScreeningControl : PropertyChangeHelper
    {
        private readonly ScreeningVRATestViewModel m_vraTest;
        private readonly Random m_random = new Random();
        private readonly SignalTimer m_signalTimer;

        /// <summary>
        /// Each of the six rows is one ordering of {1000, 4000, 0}; column c gives the value for
        /// column c of a grid row, and 0 means a no-sound presentation.
        /// </summary>
        private static readonly int[,] m_permutations = new int[,]
        {
            { 1000, 4000,    0},
            { 1000,    0, 4000},
            { 4000, 1000,    0},
            { 4000,    0, 1000},
            {    0, 1000, 4000},
            {    0, 4000, 1000}
        };

        /// <summary>
        /// Freehand Cell
        /// </summary>
        public ScreeningMatrixCell NstCell { get; } = new ScreeningMatrixCell {Frequency = 0, IsFreehand = true};

        public VRAScreeningControl(ScreeningVRATestViewModel test)
        {
            m_vraTest = test;

            // Nine cells stored row by row, so row r, column c lives at r*3 + c.
            Sequence = new ScreeningMatrixCell[3*3];
            for (var s = 0; s < Sequence.Count; s++)
            {
                Sequence[s] = new ScreeningMatrixCell();
            }
            // IsFreehand is still false here, so the grid is filled and cell 0 selected before the
            // freehand lists exist.
            UpdateSequence();

            PrimarySequence = new List<ScreeningMatrixCell>();
            MinorSequence = new List<ScreeningMatrixCell>();
            foreach (var freq in AudConstants.Frequencies)
            {
                // Primary frequencies other than 250 go to PrimarySequence; all others, including
                // 250, go to MinorSequence.
                if ((AudConstants.IsPrimaryFrequency(freq)) && (freq !=250))
                {
                    PrimarySequence.Add(new ScreeningMatrixCell { Frequency = freq, IsFreehand = true});
                }
                else
                {
                    MinorSequence.Add(new ScreeningMatrixCell { Frequency = freq, IsFreehand = true });
                }
            }

            ScreeningSettings.PropertyChanged += OnScreeningSettingsPropertyChanged;
            m_signalTimer = new SignalTimer();
            m_signalTimer.StopSignal += OnStopSignal;

            NewSequenceCommand = new Command(() => UpdateSequence());
        }

        public ScreeningVRATestViewModel VRATest => m_vraTest;

        private VRAScreeningSettings ScreeningSettings => VRATest.ScreeningSettings;

        public bool IsDoubleBlind
        {
            get => VRATest.IsDoubleBlind;
            set
            {
                // The value is written through to VRATest; on a real change every cell's hidden
                // state follows it, and entering double blind also draws a fresh grid.
                if (SetProperty(value, IsDoubleBlind, () => { VRATest.IsDoubleBlind = value; }))
                {
                    foreach (var cell in Sequence)
                    {
                        cell.IsHidden = value;
                    }

                    if (value)
                    {
                        UpdateSequence();
                    }
                }
            }
        }

        private bool _isFreehand;
        public bool IsFreehand
        {
            get { return _isFreehand; }
            set { SetProperty(value, ref _isFreehand); }
        }


        public IList<ScreeningMatrixCell> Sequence { get; }
        public IList<ScreeningMatrixCell> PrimarySequence { get; }
        public IList<ScreeningMatrixCell> MinorSequence { get; }

        private int m_index;
        /// <summary>
        /// Clears every selection and selects one cell, wrapping an index past the end to 0 (e.g. 9
        /// becomes 0); in freehand mode nothing changes.
        /// </summary>
        private void SelectCell(int index)
        {
            if (IsFreehand)
            {
                return;
            }
            foreach (var cell in Sequence)
            {
                cell.IsSelected = false;
            }

            m_index = index;
            if (m_index >= Sequence.Count)
            {
                m_index = 0;
            }

            Sequence[m_index].IsSelected = true;
        }

        /// <summary>
        /// Presenting Signals
        /// </summary>
        private void UpdateSequence()
        {
            if (IsFreehand)
            {
                return;
            }

            for (var r = 0; r < 3; r++)
            {
                // Sequence[r*3].SeqIndex still holds this row's permutation from the previous fill
                // (-1 on the first), so a match triggers one redraw; the second draw is kept even
                // if it matches again.
                var perm = m_random.Next(0, m_permutations.GetLength(0));
                if (perm == Sequence[r * 3].SeqIndex)
                {
                    perm = m_random.Next(0, m_permutations.GetLength(0));
                }

                for (var c = 0; c < 3; c++)
                {
                    var cell = Sequence[r * 3 + c];
                    cell.SeqIndex = perm;
                    cell.Frequency = m_permutations[perm, c];
                }
            }
            SelectCell(0);
        }

        public void Activate()
        {
            m_signalTimer.Time = TimeSpan.FromSeconds(ScreeningSettings.SignalLength);
            m_signalTimer.IsActive = true;
            SelectCell(0);
        }

        public void Deactivate()
        {
            m_signalTimer.IsActive = false;
        }

        private void OnStopSignal(SignalTimer timer)
        {
            StopSignal();
        }

        private void StopSignal()
        {
            // Both the tone and the no-sound flags are cleared, whichever kind was presented.
            m_vraTest.IsSignalPresented = m_vraTest.IsNoSoundSignalPresented = false;
            m_signalTimer.Stop();

            // After the signal on the last cell (index 8) in double blind, the mode is turned off
            // through the property setter, which unhides all cells.
            if ((!IsFreehand) && (IsDoubleBlind) && (m_index >= (Sequence.Count - 1)))
            {
                IsDoubleBlind = false;
            }

            // Advances the cursor; from the last cell, 8 + 1 = 9 wraps to 0 in SelectCell.
            SelectCell(m_index + 1);
        }

        public bool IsTestActionEnabled => true;

        public Action<bool, object> TestAction
        {
            // Each read returns a new delegate that forwards to PresentSignal.
            get => new Action<bool, object>((b,o)=>PresentSignal(b,o));
        }

        public void PresentSignal(bool test, object ocell)
        {
            // A false call ends the signal at once only when the timer is inactive; otherwise
            // ending is left to the timer's StopSignal event.
            if (!test)
            {
                if (!m_signalTimer.IsActive)
                {
                    StopSignal();
                }
                return;
            }

            m_signalTimer.Stop();
            if (m_index >= Sequence.Count)
            {
                m_index = 0;
            }

            int freq;
            // A cell given by the view supplies the frequency and becomes the selection; without
            // one, the current cursor cell is used.
            if (ocell is ScreeningMatrixCell cell)
            {
                freq = cell.Frequency;
                SelectCell(Sequence.IndexOf(cell));
            }
            else
            {
                freq = Sequence[m_index].Frequency;
            }

            // For a no-sound cell outside freehand mode, the test frequency is set at random to
            // 4000 or 1000, and only the no-sound flag is raised.
            if (freq == 0)
            {
                if (!IsFreehand)
                {
                    m_vraTest.Frequency = m_random.Next(0, 2)== 0 ? 4000 : 1000;
                }
                m_vraTest.IsNoSoundSignalPresented = true;
            }
            else
            {
                m_vraTest.Frequency = freq;
                if (!IsFreehand)
                {
                    // 4000 takes Level4000 from the settings; every other frequency takes
                    // Level1000.
                    m_vraTest.Level = (freq == 4000) ? ScreeningSettings.Level4000 : ScreeningSettings.Level1000;
                }
                m_vraTest.IsNoSoundSignalPresented = false;
                m_vraTest.IsSignalPresented = true;
            }

            // The timer starts only after the test state is set, so its StopSignal event always
            // ends a signal that is fully presented.
            m_signalTimer.Start();
        }

        private bool _isFreeTest;
        public bool IsFreeTest
        {
            get { return _isFreeTest; }
            set { SetProperty(value, ref _isFreeTest); }
        }

        private void OnScreeningSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Keeps the timer duration in step with the configured signal length in seconds.
            if (args.PropertyName == nameof(ScreeningSettings.SignalLength))
            {
                m_signalTimer.Time = TimeSpan.FromSeconds(ScreeningSettings.SignalLength);
            }
        }

        public ICommand NewSequenceCommand { get; }
    }
}
