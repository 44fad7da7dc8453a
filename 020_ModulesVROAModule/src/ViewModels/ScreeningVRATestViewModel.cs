/*
 * Runs a screening VRA test on top of the base VRA reward test. Signals are presented and freehand
 * mode is held by a VRAScreeningControl that is created on first use. Double-blind is stored here
 * and freehand is read from the control. Together these two flags decide level visibility, and
 * changing either raises notifications for ShowLevel, ShowLevel2 and IsLevelDisabled. Settings
 * come from the screening section of VROASettings.
 */
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SettingsUi;
using Seldavex.MvvmTools.Converters;
using Modules.AudBaseModule.ViewModels;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views;

namespace Modules.VROAModule.ViewModels
{
    public class ScreeningVRATestViewModel : BaseVRARewardTestViewModel, IAudiometryStoreViewModel, IVuMeterHelper
    {

        #region Member Variables

        /// <summary>
        /// Created by the ScreeningControl getter on first read, which also subscribes to its
        /// PropertyChanged event.
        /// </summary>
        private VRAScreeningControl m_screeningControl;

        #endregion

        public ScreeningVRATestViewModel(IModuleController moduleController, VROAViewModel vroaViewModel)
            : base(TestId.ScreeningVRA, moduleController, vroaViewModel)
        {
            m_name = EnumLocalizationConverter.Convert(TestId.ScreeningVRA, null);
        }

        #region Properties

        public override IVRASettings IVRASettings
        {
            get { return ScreeningSettings; }
        }

        public VRAScreeningSettings ScreeningSettings
        {
            get { return VROASettings.ScreeningSettings; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Intentionally adds no side panels for this test.
        /// </summary>
        protected override void CreateSidePanels()
        {
        }

        public override void Activate(bool loadDefaults = true)
        {
            // Makes a repeated Activate call a no-op, so the control is not activated twice.
            if (IsActive)
                return;
            base.Activate(loadDefaults);
            // The control is activated after the base, so base activation runs first.
            ScreeningControl.Activate();
        }

        public override void Deactivate(bool resetTest)
        {
            if (!IsActive)
                return;
            ScreeningControl?.Deactivate();
            // Both modes are cleared before the base deactivates, so the next activation starts
            // with levels visible; through the control, which also shows the matrix cells again.
            if (m_screeningControl != null)
                m_screeningControl.IsDoubleBlind = false;
            // The setter raises notifications only when the value actually changes.
            IsDoubleBlind = false;
            IsFreehand = false;
            base.Deactivate(resetTest);
        }

        public override bool TraditionalVRA
        {
            get { return true; }
        }

        public bool IsDeviceConnected
        {
            get { return false; }
        }

        #endregion

        #region Public Property Members

        #region AT

        protected override void StartVRA()
        {
            base.StartVRA();
        }

        protected override void StopVRA()
        {
            base.StopVRA();
            // Stopping the test ends double-blind mode, which makes the levels and the matrix cells
            // visible again.
            ScreeningControl.IsDoubleBlind = false;
        }

        /// <summary>
        /// When the test action is disabled, nothing is presented.
        /// </summary>
        protected override void Test(bool test)
        {
            if(!IsTestActionEnabled)
                return;
            ScreeningControl.PresentSignal(test, null);
        }

        protected override ISetup GenerateSetup()
        {
            return new BaseSetupViewModel(ScreeningSettings, EnumLocalizationConverter.Convert(TestId.ScreeningVRA, null), TestId.ScreeningVRA);
        }

        public override bool ShowLevel
        {
            // Double-blind on and freehand off gives false, hiding the level. Freehand on gives
            // true whatever the double-blind state.
            get { return IsFreehand || !IsDoubleBlind; }
        }

        public override bool ShowLevel2
        {
            get { return IsFreehand || !IsDoubleBlind; }
        }

        public override bool IsLevelDisabled
        {
            // The level can be edited only in freehand mode.
            get { return !IsFreehand; }
        }

        public override bool IsDoubleBlind
        {
            // The nullable backing field reads as false until it is first set.
            get { return m_isDoubleBlind ?? false; }
            set
            {
                // Sound monitors and the dependent properties update only when SetProperty reports
                // a change.
                if (SetProperty(value, ref m_isDoubleBlind))
                {
                    UpdateSoundMonitors();
                    OnPropertyChanged(nameof(ShowLevel), nameof(ShowLevel2), nameof(IsLevelDisabled));
                }
                   
            }
        }

        public bool IsFreehand
        {
            get { return ScreeningControl.IsFreehand; }
            set
            {
                // The value lives in the control, so the callback writes it there. Notifications
                // for the dependent properties come from OnScreeningControlPropertyChanged when
                // the control reports IsFreehand.
                SetProperty(value, IsFreehand, () =>
                {
                    ScreeningControl.IsFreehand = value;
                } );
            }
        }

        public override Action<bool> TestAction
        {
            // Each read returns a new delegate. Unlike Test, it does not check
            // IsTestActionEnabled.
            get { return b => ScreeningControl.PresentSignal(b, null); }
        }

        #endregion

        public VRAScreeningControl ScreeningControl
        {
            get
            {
                if (m_screeningControl == null)
                {
                    m_screeningControl = new VRAScreeningControl(this);
                    // Subscribed once, when the control is created, so control changes are relayed
                    // for the view model's lifetime.
                    m_screeningControl.PropertyChanged +=OnScreeningControlPropertyChanged;
                }
                return m_screeningControl;
            }
        }

        #endregion

        #region Private Methods

        private void OnScreeningControlPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only IsFreehand is relayed. It is matched by name, so the control's property must
            // carry the same name.
            if (args.PropertyName == nameof(IsFreehand))
                OnPropertyChanged(nameof(IsFreehand), nameof(ShowLevel), nameof(ShowLevel2), nameof(IsLevelDisabled));
        }

        protected override System.Windows.FrameworkElement GenerateView()
        {
            // The view receives this view model as its context.
            return new VRAScreeningTestView(this);
        }

        #endregion
    }
}
