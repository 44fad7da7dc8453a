/*
 * View model for the AUX communication dialog: it binds gain, level, balance, noise and input
 * switches to the stored settings and to a live VROAAuxControl. ActivateAux and DeactivateAux
 * switch the hardware on and off, and both attach or detach a device watcher and the hardware
 * error handler. The watcher and the error handler call RefreshDevices on the UI dispatcher, which
 * reapplies the stored devices when the hardware comes back. The Setup button opens
 * AuxSetupViewModel, then reapplies and reactivates the devices if they changed or are configured
 * but idle. Dialog Activate and Deactivate only turn the VU meter and monitors on and off.
 */
using InputType = Common.Interfaces.Enums.InputType;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Modules.AudBaseModule.ViewModels;
using Modules.VROA.AUXControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Modules.VROAModule.Views;
using Tools;


namespace Modules.VROAModule.ViewModels
{
  public class AuxControlViewModel : BaseDialogViewModel
  {
    private readonly VROAAuxControlSettings m_auxSettings;
    private readonly VROAAuxControl m_auxControl;
    private readonly MonitorsViewModel m_monitorsViewModel;
    private double m_inputVuValue;
    private DeviceChangeWatcher m_deviceWatcher;


    public AuxControlViewModel(VROAAuxControlSettings auxSettings, MonitorsViewModel monitorsViewModel)
    {
      m_auxSettings = auxSettings;

      m_auxControl = new VROAAuxControl(auxSettings);

      m_monitorsViewModel = monitorsViewModel;

      // The base buttons are replaced by Close on the right and Setup on the left; Setup is
      // handled in Pressed.
      m_buttons.Clear();

      m_buttons.Add(new DialogButton(ButtonType.Close) { HorizontalAlignment = HorizontalAlignment.Right });
      m_buttons.Add(new DialogButton(ButtonType.Setup, Resources.Setup)
      {
        Icon = new SettingsIcon(), 
        BorderThickness = new Thickness(0.75),
        MinWidth = 60,
        Padding = new Thickness(10, 2, 10, 2),
        Focusable = false,
        HorizontalAlignment = HorizontalAlignment.Left
      });

      // The Mic1 level reported by the VU meter is written to InputVuValue, which raises a change
      // for the bound meter.
      m_auxControl.InputVuMeter.RegisterCallback(InputType.Mic1, (signal, level) =>
      {
        InputVuValue = level;
      });

      m_title = VRAResources.AUXCommTitle;

      m_icon = new TalkForwardIcon();
    }



    public VROAAuxControl AuxControl => m_auxControl;


    public VROAAuxControlSettings AuxSettings => m_auxControl.Settings;


    public MonitorsViewModel MonitorsViewModel => m_monitorsViewModel;


    public double InputVuValue
    {
      get => m_inputVuValue;
      set => SetProperty(value, ref m_inputVuValue);
    }


    /// <summary>
    /// Does nothing while audio is running. Otherwise, if an output device is known, the stored
    /// devices are applied again and the control is reactivated. The connection flags are then
    /// refreshed so the view updates.
    /// </summary>
    private void RefreshDevices()
    {
      if (AuxControl.IsAudioActive)
        return;

      if (!AuxControl.OutputDeviceInfo.IsEmpty())
      {
        AuxControl.SetDevices(AuxSettings.OutputDevice, AuxSettings.InputDevice);
        AuxControl.Reactivate();

        UpdateConnections();
      }
    }


    /// <summary>
    /// Only events touching the configured output or input device, matched by hardware id, cause a
    /// refresh. An arrival waits 2000 ms before refreshing, while a removal refreshes at once.
    /// </summary>
    private void OnDeviceChanged(bool arrived, IEnumerable<DeviceChangeWatcher.Device> devices)
    {
      var device = devices?.FirstOrDefault(d => DeviceChangeWatcher.MatchDevices(d.Id, AuxSettings.OutputDevice?.HardwareId) || DeviceChangeWatcher.MatchDevices(d.Id, AuxSettings.InputDevice?.HardwareId));
      if (device != null)
      {
        if (arrived)
        {
          Task.Delay(2000).ContinueWith((_) =>
          {
            // The Task.Delay continuation runs on a pool thread, so the refresh is posted to the
            // UI dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(RefreshDevices));
          });
        }
        else
        {
          Application.Current.Dispatcher.BeginInvoke(new Action(RefreshDevices));
        }
      }
    }


    /// <summary>
    /// Hardware is started only when an output device is configured, but the watcher and error
    /// handler are attached either way so a later plug-in is noticed.
    /// </summary>
    public void ActivateAux()
    {
      if (m_auxSettings?.OutputDevice != null)
        AuxControl.Activate();

      ActivateDeviceWatcher(true);

      // Removing the handler before adding it keeps repeated ActivateAux calls from subscribing it
      // twice.
      AuxControl.Device.DeviceError -= OnHardwareDeviceError;
      AuxControl.Device.DeviceError += OnHardwareDeviceError;

      IsNoiseEnabled = false;

      UpdateConnections();

      if (IsShown)
        AuxControl.InputVuMeter.IsActive = true;
    }

    public void DeactivateAux()
    {
      AuxControl.Device.DeviceError -= OnHardwareDeviceError;

      ActivateDeviceWatcher(false);

      IsNoiseEnabled = false;

      AuxControl.Deactivate();

      UpdateConnections();
    }

    /// <summary>
    /// Keeps at most one watcher. Turning it off stops it, detaches the handler, disposes it and
    /// clears the field so the next activation creates a new one.
    /// </summary>
    private void ActivateDeviceWatcher(bool activate = true)
    {
      if (activate)
      {
        if (m_deviceWatcher == null)
        {
          m_deviceWatcher = new DeviceChangeWatcher();
          m_deviceWatcher.DeviceChangedEx += OnDeviceChanged;
          m_deviceWatcher.Start(3000);
        }

      }
      else
      {
        if (m_deviceWatcher != null)
        {
          m_deviceWatcher.Stop();
          m_deviceWatcher.DeviceChangedEx -= OnDeviceChanged;
          m_deviceWatcher.Dispose();
          m_deviceWatcher = null;
        }
      }
    }

    protected override void Activate()
    {
      m_auxControl.InputVuMeter.IsActive = true;
      // A device without monitors (the ONE) hands out no monitors view model.
      if (m_monitorsViewModel != null)
        m_monitorsViewModel.IsActive = true;
    }


    protected override void Deactivate()
    {
      if (m_monitorsViewModel != null)
        m_monitorsViewModel.IsActive = false;
      m_auxControl.InputVuMeter.IsActive = false;
    }


    public bool IsAudioActive => m_auxControl?.IsAudioActive ?? false;


    /// <summary>
    /// Reports false whenever audio is inactive, whatever the control says about input.
    /// </summary>
    public bool IsInputActive => IsAudioActive ? (m_auxControl?.IsInputActive ?? false) : false;


    public bool IsInputEnabled
    {
      get => AuxSettings.IsInputEnabled;
      set
      {
        // The setting is written only when the value differs, and only then is the live control
        // updated, so a setter call with the same value leaves the hardware alone.
        if (SetProperty(value, AuxSettings.IsInputEnabled, () => { AuxSettings.IsInputEnabled = value; }))
          m_auxControl.IsInputEnabled = value;
      }
    }


    public bool IsNoiseEnabled
    {
      get => m_auxControl.IsNoiseEnabled;
      set => SetProperty(value, IsNoiseEnabled, () => { m_auxControl.IsNoiseEnabled = value; });
    }

    private void UpdateConnections()
    {
      OnPropertyChanged(nameof(IsAudioActive));
      OnPropertyChanged(nameof(IsInputActive));
    }


    /// <summary>
    /// The three sliders share a 0 to 100 range, and AuxBalanceInput is derived from the upper
    /// bound.
    /// </summary>
    public Tuple<double, double> AuxInputGainRange => new Tuple<double, double>(0, 100);


    public Tuple<double, double> AuxOutputLevelRange => new Tuple<double, double>(0, 100);


    public Tuple<double, double> AuxBalanceRange => new Tuple<double, double>(0, 100);


    public double AuxInputGain
    {
      get => AuxSettings.InputGain;
      set
      {
        if (SetProperty(value, AuxSettings.InputGain, () => { AuxSettings.InputGain = value; }))
          m_auxControl.InputGain = value;
      }
    }


    public double AuxOutputLevel
    {
      get => AuxSettings.Level;
      set
      {
        if (SetProperty(value, AuxSettings.Level, () => { AuxSettings.Level = value; }))
          m_auxControl.Level = value;
      }
    }


    public double AuxBalance
    {
      get => AuxSettings.Balance;
      set
      {
        // A balance change also raises both derived balance values so their bindings refresh.
        if (SetProperty(value, AuxSettings.Balance, () => { AuxSettings.Balance = value; }))
        {
          m_auxControl.NoiseToMicBalance = value;
          OnPropertyChanged(nameof(AuxBalanceInput));
          OnPropertyChanged(nameof(AuxBalanceNoise));
        }
      }
    }


    /// <summary>
    /// Input and noise shares add up to the range maximum, for example a balance of 30 gives noise
    /// 30 and input 70.
    /// </summary>
    public double AuxBalanceInput => AuxBalanceRange.Item2 - AuxBalance;


    public double AuxBalanceNoise => AuxBalance;

    public IList<AuxNoiseType> NoiseTypes => new List<AuxNoiseType> { AuxNoiseType.None, AuxNoiseType.SignalLength, AuxNoiseType.All };

    public AuxNoiseType NoiseType
    {
      get => AuxSettings.NoiseType;
      set => SetProperty(value, AuxSettings.NoiseType, () => { AuxSettings.NoiseType = value; });
    }

    public IList<SignalType> NoiseSignalTypes => new List<SignalType>() { SignalType.WhiteNoise, SignalType.SpeechNoise, SignalType.Hoth, SignalType.Babble, SignalType.CocktailParty };

    public SignalType NoiseSignalType
    {
      get => AuxSettings.NoiseSignalType;
      set
      {
        if (SetProperty(value, AuxSettings.NoiseSignalType, () => { AuxSettings.NoiseSignalType = value; }))
          m_auxControl.SignalType = value;
      }
    }


    /// <summary>
    /// The watcher is paused, and noise and input are switched off while the setup dialog is open,
    /// then restored afterwards. If the dialog returns OK, the chosen devices are applied.
    /// </summary>
    private void Setup()
    {
      m_deviceWatcher?.Stop();

      bool wasNoiseEnabled = IsNoiseEnabled;
      bool wasInputEnabled = IsInputEnabled;

      IsNoiseEnabled = IsInputEnabled = false;

      bool outputChanged = SuiteProps.Dialog.ShowDialog(new AuxSetupViewModel(AuxControl)).IsOK();
      if (outputChanged) 
      {
        AuxControl.SetDevices(AuxSettings.OutputDevice, AuxSettings.InputDevice);
      }

      // Reactivates when devices changed, or when an output device is set but audio is not
      // running, for example after the device was plugged back in during setup.
      if (outputChanged || (!m_auxControl.OutputDeviceInfo.IsEmpty() && !m_auxControl.IsAudioActive))
      {
        m_auxControl.Deactivate();
        ActivateAux();
      }

      IsNoiseEnabled = wasNoiseEnabled;
      IsInputEnabled = wasInputEnabled;

      m_deviceWatcher?.Start();
    }

    /// <summary>
    /// Setup is handled here and not passed to the base handler; every other button goes to the
    /// base.
    /// </summary>
    public override void Pressed(DialogButton button)
    {
      if (button.ButtonType == ButtonType.Setup)
      {
        Setup();
        return;
      }

      base.Pressed(button);
    }

    public override bool HandleKeyDown(System.Windows.Input.Key key, bool repeat)
    {
      if (base.HandleKeyDown(key, repeat))
      {
        return true;
      }

      return false;
    }

    protected override FrameworkElement GenerateView()
    {
      return new AuxControlView(this);
    }


    /// <summary>
    /// Device errors may arrive off the UI thread, so the handler posts itself to the dispatcher
    /// and returns. On the UI thread it stops the hardware, logs the code and message, and shows an
    /// error. It then restarts the device watcher that DeactivateAux stopped, so reconnecting the
    /// device can trigger RefreshDevices.
    /// </summary>
    private void OnHardwareDeviceError(uint code, string message)
    {
      if (!Application.Current.Dispatcher.CheckAccess())
      {
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        { 
          OnHardwareDeviceError(code, message); 
        }));

        return;
      }

      DeactivateAux();

      ErrorLogger.LogWithTime("VroaAuxHardware", string.Format("Device communication failed, code: {0} {1}", code, message ?? ""));
      SuiteProps.ErrorMessageBox(VRAResources.AuxHardwareFailure + "\n\n" + message, Resources.Hardware);

      ActivateDeviceWatcher(true);
    }

  }
}
