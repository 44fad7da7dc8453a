using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Rem;
using Common.Icons;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Modules.BaseModule.ViewModels.Common;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.ViewModels.Fitting;
using Modules.HitModule.ViewModels.Tests;
using Modules.HitModule.Views.Fitting;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.HitModule.ViewModels
{
    /// <summary>
    /// Wraps a single fitting test (HitFitting or HitMPO) under its own test id, and the wrapper
    /// itself serves as that test's parent and view context.
    /// </summary>
    internal class HitFittingTestWrapperViewModel : BaseHitTestWrapperViewModel, IHitTestViewModel
    {
        readonly HitFittingTestViewModel m_fittingTestViewModel;

        public HitFittingTestWrapperViewModel(TestId testId, HitModuleViewModel hitModuleViewModel, IHitTestViewModel hitTestViewModel = null)
                : base(testId, hitModuleViewModel)
        {
            //build fitting view models
            m_fittingTestViewModel = new HitFittingTestViewModel(testId, hitModuleViewModel,
                                                                 hitTestViewModel ?? this);
            m_tests.Add(m_fittingTestViewModel);
        }

        /// <summary>
        /// Base activation runs first, then the fitting test is selected and activated with the
        /// same loadDefaults flag.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            base.Activate(loadDefaults);

            //set default test
            SelectedTest = m_fittingTestViewModel;

            //activate
            m_fittingTestViewModel.Activate(loadDefaults);
        }

        /// <summary>
        /// The selection is cleared last, once both the child and the base have been deactivated.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            //deactivate the test
            m_fittingTestViewModel.Deactivate(resetTest);

            //base deactivate - must be after child deactivate to ensure child tests save measured values
            base.Deactivate(resetTest);

            SelectedTest = null;
        }

        /// <summary>
        /// This can be called off the UI thread, so it re-invokes itself on the view's dispatcher
        /// before touching the side panel collection.
        /// </summary>
        protected override void UpdateSidePanels()
        {
            //called by all modules to force a rebuild of side panels - required for dynamic building of controls side panel etc...

            //ensure we are on the UI thread
            if (!View.Dispatcher.CheckAccess())
            {
                View.Dispatcher.Invoke(UpdateSidePanels);
                return;
            }

            //find which side panel is currently selected - we want to re-add this after the dynamic update
            var currentSidePanel = ActiveSidePanel;

            // The controls panel is created only once and always stays first, so repeated rebuilds
            // keep the same instance.
            if (m_sidePanels.Count == 0)
            {
                //add default test controls side panel, added first
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(),
                                                   new FittingControlsView(this)));
            }

            //add the remaining custom side panels
            m_sidePanels.Remove(FittingSidePanelViewModel);
            // Removing before adding keeps a single fitting panel instance and moves it to the end
            // of the collection.
            m_sidePanels.Add(FittingSidePanelViewModel);

            //assign the selected side panel, default will apply if it is no longer in the collection
            ActiveSidePanel = currentSidePanel != null && m_sidePanels.Contains(currentSidePanel) ? currentSidePanel : m_sidePanels.FirstOrDefault();
        }

        public HitFittingTestViewModel FittingTestViewModel
        {
            get
            {
                return m_fittingTestViewModel;
            }
        }

        public FittingSidePanelViewModel FittingSidePanelViewModel
        {
            get { return m_fittingTestViewModel.FittingSidePanelViewModel; }
        }

        /// <summary>
        /// Signal options come from the fitting settings' signals of this test (MPO or fitting).
        /// </summary>
        protected override HitSignalsViewModel CreateSignalsViewModel()
        {
            return new HitSignalsViewModel(TestId, TestId == TestId.HitMPO ? m_hitSettings.HitFittingSettings.MpoSignalSettings : m_hitSettings.HitFittingSettings.HitSignalSettings);
        }

        protected override ISetup GenerateSetup()
        {
            return new HitTestSetupViewModel(m_hitModuleViewModel, m_hitSettings.HitTestSettings, TestId);
        }

        protected override FrameworkElement GenerateView()
        {
            return new HitFittingTestView(this);
        }
    }
}
