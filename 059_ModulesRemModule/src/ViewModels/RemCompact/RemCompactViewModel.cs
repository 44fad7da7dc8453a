/*
 * Backs a compact real-ear window: it forwards ear side and dual-plot settings straight to a
 * ReXrTestViewModel and switches the test selected in the parent RemViewModel. The test choice
 * starts at REAR and accepts only LiveSpeechMap, REIG, REAR and REAG. Any other value leaves the
 * choice as it is but still reselects the current test and raises a change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Modules.RemModule.ViewModels.ReXr;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.Views.RemCompact;

namespace Modules.RemModule.ViewModels.RemCompact
{
    class RemCompactViewModel : PropertyChangeHelper, IWindowViewModel, IRemLegendViewModel
    {
        private readonly ReXrTestViewModel m_remTestViewModel;
        private readonly RemViewModel m_remViewModel;

        private FrameworkElement m_view;
        private TestId m_testId = TestId.REAR;

        public RemCompactViewModel(ReXrTestViewModel remTestViewModel, RemViewModel remViewModel)
        {
            m_remTestViewModel = remTestViewModel;
            m_remViewModel = remViewModel;

            // Back closes this window through the dialog helper; tube calibration is enabled only
            // while the test can start.
            BackCommand = new ManualCommand(() => remViewModel.ModuleController.DialogHelper.CloseWindow(this));
            ShowTubeCalibrationCommand = new ManualCommand(ShowTubeCalibration, () => remTestViewModel.CanStart);
            
        }

        public RemViewModel RemViewModel => m_remViewModel;
        public BaseRemTestViewModel RemTestViewModel => m_remTestViewModel;

        /// <summary>
        /// No local field: the value lives on the wrapped test view model, and SetProperty gets the
        /// current value plus an action that writes the new one.
        /// </summary>
        public Earside Earside
        {
            get { return m_remTestViewModel.Earside; }
            set { SetProperty(value, Earside, () => { m_remTestViewModel.Earside = value; }); }
        }

        public bool UseDualPlot
        {
            get { return m_remTestViewModel.UseDualPlot; }
            set { SetProperty(value, UseDualPlot, () => { m_remTestViewModel.UseDualPlot = value; }); }
        }
        
        public TestId TestId
        {
            get { return m_testId; }
            set
            {
                // An equal value returns early, so the parent's selection is not touched.
                if (value == m_testId)
                    return;
                switch (value)
                {
                    case TestId.LiveSpeechMap:
                    case TestId.REIG:
                    case TestId.REAR:
                    case TestId.REAG:
                        m_testId = value;
                        break;
                }
                // This runs even when the switch rejected the value, so the parent reselects the
                // test in m_testId; SelectedTest becomes null when no test in the list matches.
                m_remViewModel.SelectedTest = m_remViewModel.Tests.FirstOrDefault(n => n.TestId == m_testId);
                OnPropertyChanged(nameof(TestId));
            }
        }

        private void ShowTubeCalibration()
        {
            m_remViewModel.ShowTubeCalibration();
        }

        public ICommand BackCommand { get; }
        public ManualCommand ShowTubeCalibrationCommand { get; }
        
        public Type WindowsType => typeof(RemCompactView);
        public FrameworkElement View => m_view ?? (m_view = new System.Windows.Controls.TextBlock{Text = "Not implemented"});
    }
}
