using System.Collections.Generic;
using System.Windows;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.TargetCalculator;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.Views.RemCommon;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The fitting side panel: the prescription chosen for the current test (kept by the target
    /// calculator manager in the fitting settings) and whether the client's REUR or a predicted one
    /// is used for the targets.
    /// </summary>
    public class FittingSidePanelViewModel : BaseSidePanel
    {
        private UIElement m_icon;
        private UIElement m_panel;
        private readonly TargetCalculatorManager m_targetCalculatorManager;
        private TestId m_testId;
        private bool m_usePredictedReur;
        private bool m_couplerDependsOnReur;
        private string m_targetCalculatorMessage;

        public FittingSidePanelViewModel(IModuleViewModel moduleViewModel, TargetCalculatorManager targetCalculatorManager,
            ITargetCalculatorControl targetCalculatorControl, TestId testId)
        {
            ModuleViewModel = moduleViewModel;
            m_targetCalculatorManager = targetCalculatorManager;
            TargetCalculatorControl = targetCalculatorControl;
            m_testId = testId;
        }

        public IModuleViewModel ModuleViewModel { get; }

        public override UIElement Icon => m_icon ?? (m_icon = new SettingsIcon());

        public override UIElement Panel => m_panel ?? (m_panel = new FittingSidePanel(this));

        /// <summary>The test whose targets are shown; null for the module-wide panel.</summary>
        public ITargetCalculatorControl TargetCalculatorControl { get; }

        /// <summary>The test whose prescription is shown and chosen.</summary>
        public TestId TestId
        {
            get => m_testId;
            set
            {
                if (!SetProperty(value, ref m_testId)) return;
                OnPropertyChanged(nameof(Prescriptions));
                OnPropertyChanged(nameof(FittingPrescription));
                OnPropertyChanged(nameof(FittingPrescriptionType));
            }
        }

        public FittingSettings FittingSettings => m_targetCalculatorManager.FittingSettings;

        public IList<string> Prescriptions => m_targetCalculatorManager.GetPrescriptions(m_testId);

        public string FittingPrescription
        {
            get => m_targetCalculatorManager.GetSelectedPrescription(m_testId);
            set
            {
                if (value == FittingPrescription || !m_targetCalculatorManager.SelectPrescription(m_testId, value)) return;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FittingPrescriptionType));
            }
        }

        public FittingPrescriptionType FittingPrescriptionType => m_targetCalculatorManager.GetSelectedPrescriptionType(m_testId);

        /// <summary>Targets use the REUR predicted by the prescription instead of the client's.</summary>
        public bool UsePredictedReur
        {
            get => m_usePredictedReur;
            set => SetProperty(value, ref m_usePredictedReur);
        }

        /// <summary>The coupler targets take the client's REUG into account.</summary>
        public bool CouplerDependsOnReur
        {
            get => m_couplerDependsOnReur;
            set => SetProperty(value, ref m_couplerDependsOnReur);
        }

        /// <summary>A message of the target calculator, shown in a popup when set.</summary>
        public string TargetCalculatorMessage
        {
            get => m_targetCalculatorMessage;
            set => SetProperty(value, ref m_targetCalculatorMessage);
        }
    }
}
