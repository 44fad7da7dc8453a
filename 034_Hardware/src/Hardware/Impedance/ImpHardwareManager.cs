/*
 * Loads impedance source plugins from the "*.imp.dll" assemblies in the install path and keeps one
 * descriptor per creator found. It also tracks which source is selected. At construction each
 * assembly is probed for an ImpSourceCreator type and an ImpSourceEnumerator type under the
 * Hardware.Impedance namespace. The first selection comes from the Device setting, and later
 * changes to that setting reselect through GetImp and the SelectedImp setter. Sources are created
 * on first lookup and cached per descriptor, so repeated lookups of one name return the same
 * instance. The most recently constructed manager is exposed through the static Current until it
 * is disposed.
 */
using Common.Config.TestSettings.Impedance;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Impedance;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Tools;

namespace Hardware.Impedance
{
    public class ImpHardwareManager : PropertyChangeHelper, IDisposable
    {
        private class ImpDescriptor
        {
            internal IImpSourceCreator Creator { get; set; }
            internal IImpSource Source { get; set; }
        }

        /// <summary>
        /// One entry per discovered creator; Source stays null until GetImp first succeeds for that
        /// name.
        /// </summary>
        private readonly List<ImpDescriptor> m_imps = new List<ImpDescriptor>();
        
        private IImpSource m_selectedImp;

        public static ImpHardwareManager Current { get; private set; }
        public ImpHardwareManager(IConfiguration configuration)
        {
            // Each new instance overwrites Current, and Dispose clears it without checking which
            // instance is stored.
            Current = this;

            Configuration = configuration;
            ImpSettings = configuration.SettingsManager.GetSetting<ImpSettings>();
            
            ImpSettings.PropertyChanged += OnImpSettingsPropertyChanged;

            var prefix = "Hardware.Impedance";

            // Only the top-level install folder is searched. An exception in one file is logged
            // under its name without extension, and the loop moves on; entries already added from
            // that file stay in the list.
            foreach (var file in Directory.EnumerateFiles(configuration.InstallPath, "*.imp.dll"))
            {
                try
                {
                    var impAsem = Assembly.LoadFile(file);

                    Type t = impAsem?.GetType($"{prefix}.ImpSourceCreator");
                    if (t != null)
                    {
                        if (Activator.CreateInstance(t) is IImpSourceCreator creator)
                            m_imps.Add(new ImpDescriptor{Creator = creator});
                    }
                    
                    t = impAsem?.GetType($"{prefix}.ImpSourceEnumerator");
                    if (t != null)
                    {
                        if (Activator.CreateInstance(t) is IImpSourceEnumerator enumerator)
                        {
                            // Each enumerated creator becomes its own descriptor, so one assembly
                            // can contribute several names.
                            foreach (var s in enumerator.ImpSources)
                                m_imps.Add(new ImpDescriptor { Creator = s });
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log(Path.GetFileNameWithoutExtension(file), ex);
                }
            }

            // Null when the Device setting is empty or matches no creator name.
            m_selectedImp = GetImp(ImpSettings.Device);
        }


        public IConfiguration Configuration { get; }
        public ImpSettings ImpSettings { get; }

        /// <summary>
        /// Built anew on each read; if two creators share a name it appears twice, but GetImp
        /// resolves only the first.
        /// </summary>
        public List<string> AvailableImps => m_imps.Select(s => s.Creator.Name).ToList();

        public IImpSource SelectedImp
        {
            get => m_selectedImp;
            set
            {
                // Assigning the current instance again does nothing, so it is not stopped.
                if(ReferenceEquals(value,m_selectedImp)) return;

                // The outgoing source is stopped before the new one is stored and the change is
                // raised.
                m_selectedImp?.Stop();
                SetProperty(value, ref m_selectedImp);
            }
        }
        
        public IImpSource GetImp(string name)
        {
            if(string.IsNullOrEmpty(name)) return null;
            // Case-sensitive ordinal match; the first matching descriptor wins.
            var d = m_imps.FirstOrDefault(i=> i.Creator.Name == name);
            
            if(d == null) return null;

            try
            {
                // If CreateImpSource throws, Source stays null, the error is logged under the
                // device name, and the next call tries again.
                return d.Source ?? (d.Source = d.Creator.CreateImpSource());
            }
            catch (Exception e)
            {
                ErrorLogger.Log(name, e);
            }

            return null;
        }

        private void OnImpSettingsPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            switch (agrs.PropertyName)
            {
                // Changes to any other setting are ignored.
                case nameof(ImpSettings.Device):
                    SelectedImp = GetImp(ImpSettings.Device);
                    break;
            }
        }

        /// <summary>Generate license key file</summary>
        /// <param name="keyPath">full path to license key file</param>
        /// <param name="tympTag">Secure TympTag hardware</param>
        /// <param name="deviceSerial">device serial number, last byte serves as a tag and cannot be matched</param>
        /// <param name="password">optional encryption password</param>
        /// <param name="altDeviceSerial">(optional) alternative device serial number (old serial)</param>
        public static void MakeLicense(string keyPath, string tympTag, string deviceSerial, string password = null, uint? altDeviceSerial = null)
        {
            // Without a supervisor key the call returns without writing anything.
            if (SupervisorKey.HaveSupervisor)
                BaseImpSource.MakeLicense(keyPath, tympTag, deviceSerial, password, altDeviceSerial);
        }

        public void Dispose()
        {
            // Only the static reference is cleared; the selected source is left running.
            Current = null;
        }
    }
}
