/*
 * View model for the AUX device setup dialog: it lists the output and input devices and lets the
 * user pick one of each. The lists are built when the dialog first activates and rebuilt by a
 * device watcher whenever devices change. OnOK writes the choices into the control's settings and
 * reports whether anything changed. If nothing changed it closes as Cancel, so the caller does not
 * reapply the devices.
 */
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Modules.VROA.AUXControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Modules.VROAModule.Views;
using Tools;


namespace Modules.VROAModule.ViewModels
{
  public class AuxSetupViewModel : BaseDialogViewModel
  {
    /// <summary>
    /// Wraps a device so the no-device entry, whose DeviceInfo is null, can still be a non-null
    /// list item.
    /// </summary>
    public class DeviceInfoWrapper
    {
      public IStreamingDeviceInfo DeviceInfo { get; set; }
    }

    private readonly VROAAuxControl m_auxControl;
    private IList<DeviceInfoWrapper> m_auxOutputDevices;
    private IList<DeviceInfoWrapper> m_auxInputDevices;
    private DeviceInfoWrapper m_auxOutputDevice;
    private DeviceInfoWrapper m_auxInputDevice;
    private DeviceChangeWatcher m_deviceWatcher;
    /// <summary>
    /// Set by any selection change after activation or by OnOK when a choice differs from the
    /// settings; decides whether OK is reported.
    /// </summary>
    private bool m_changed;


    public AuxSetupViewModel(VROAAuxControl auxControl)
    {
      m_auxControl = auxControl;

      m_buttons.Clear();

      m_buttons.Add(new DialogButton(ButtonType.OK) { HorizontalAlignment = HorizontalAlignment.Right });
      m_buttons.Add(new DialogButton(ButtonType.Cancel) { HorizontalAlignment = HorizontalAlignment.Right });

      m_title = Resources.AUXDevice;

      m_icon = new SettingsIcon();
    }
                       
    public VROAAuxControl AuxControl => m_auxControl;


    public VROAAuxControlSettings AuxSettings => m_auxControl.Settings;


    /// <summary>
    /// The device lists are enumerated only on the first activation. m_changed is reset at the end
    /// because the selections set above would otherwise count as user changes.
    /// </summary>
    protected override void Activate()
    {
      base.Activate();

      if (m_auxOutputDevices == null)
        RefreshDevices();

      // A stored device that is not attached now is kept, so OK does not erase it from the settings.
      AuxOutputDevice = AuxOutputDevices.FirstOrDefault(d => Equals(d.DeviceInfo, AuxSettings.OutputDevice)) ?? new DeviceInfoWrapper() { DeviceInfo = AuxSettings.OutputDevice };
      AuxInputDevice = AuxInputDevices.FirstOrDefault(d => Equals(d.DeviceInfo, AuxSettings.InputDevice)) ?? new DeviceInfoWrapper() { DeviceInfo = AuxSettings.InputDevice };

      if (m_deviceWatcher == null)
      {
        m_deviceWatcher = new DeviceChangeWatcher();

        m_deviceWatcher.DeviceChanged += OnDeviceChanged;
        m_deviceWatcher.Start();
      }

      m_changed = false;
    }

    protected override void Deactivate()
    {
      if (m_deviceWatcher != null)
      {
        m_deviceWatcher.DeviceChanged -= OnDeviceChanged;
        m_deviceWatcher.Dispose();
        m_deviceWatcher = null;
      }

      base.Deactivate();
    }


    /// <summary>
    /// A null enumeration result is treated as empty, and a null entry is put at index 0 for "no
    /// device". For example, two found devices give three entries, the first with DeviceInfo null.
    /// </summary>
    private IList<DeviceInfoWrapper> EnumerateAuxDevices(bool isCapture)
    {
      IList<IStreamingDeviceInfo> names = VROAAuxControl.EnumerateDevices(isCapture);
      if(names == null)
        names = new List<IStreamingDeviceInfo>();

      names.Insert(0, null);

      return names.Select(di => new DeviceInfoWrapper() { DeviceInfo = di }).ToList();
    }


    public IList<DeviceInfoWrapper> AuxOutputDevices => m_auxOutputDevices;


    public IList<DeviceInfoWrapper> AuxInputDevices => m_auxInputDevices;


    public DeviceInfoWrapper AuxOutputDevice
    {
      get => m_auxOutputDevice;
      set
      {
        if (SetProperty(value, ref m_auxOutputDevice))
          m_changed = true;
      }
    }


    public DeviceInfoWrapper AuxInputDevice
    {
      get => m_auxInputDevice;
      set
      {
        if (SetProperty(value, ref m_auxInputDevice))
          m_changed = true;
      }
    }


    /// <summary>
    /// A user who changed a selection and then changed it back still gets true, because m_changed
    /// stays set.
    /// </summary>
    protected override bool OnOK()
    {
      if (!Equals(AuxOutputDevice.DeviceInfo, AuxSettings.OutputDevice))
      {
        AuxSettings.OutputDevice = AuxOutputDevice.DeviceInfo;
        m_changed = true;
      }

      if (!Equals(AuxInputDevice.DeviceInfo, AuxSettings.InputDevice))
      {
        AuxSettings.InputDevice = AuxInputDevice.DeviceInfo;
        m_changed = true;
      }

      if (m_changed)
        return true;

      Close(ButtonType.Cancel);
      return false;
    }


    /// <summary>
    /// Rebuilds both lists and reselects the stored devices. If a stored device is absent, the
    /// first entry is chosen, which is the no-device entry, so OK would then write null into the
    /// settings.
    /// </summary>
    private void RefreshDevices()
    {
      m_auxOutputDevices = EnumerateAuxDevices(false);
      m_auxInputDevices = EnumerateAuxDevices(true);

      OnPropertyChanged(nameof(AuxOutputDevices));
      OnPropertyChanged(nameof(AuxInputDevices));

      AuxOutputDevice = AuxOutputDevices.FirstOrDefault(d => Equals(d.DeviceInfo, AuxSettings.OutputDevice)) ?? AuxOutputDevices.FirstOrDefault();
      AuxInputDevice = AuxInputDevices.FirstOrDefault(d => Equals(d.DeviceInfo, AuxSettings.InputDevice)) ?? AuxInputDevices.FirstOrDefault();
    }


    /// <summary>
    /// Watcher events can come from another thread, so the rebuild is posted to the UI dispatcher.
    /// </summary>
    private void OnDeviceChanged(bool arrived)
    {
      Application.Current.Dispatcher.BeginInvoke(new Action(RefreshDevices));
    }

    public override void Pressed(DialogButton button)
    {
      base.Pressed(button);
    }

    protected override FrameworkElement GenerateView()
    {
      return new AuxSetupView(this);
    }
  }
}
