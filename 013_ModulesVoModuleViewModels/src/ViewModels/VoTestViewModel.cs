/*
 * Keeps a flat list of view models for the ear images in the module's sessions. The list is
 * rebuilt whenever OnDataUpdated runs, which Activate also calls. Sending an image hands it to the
 * module's DrumBeat control together with the selected client's id and age; both are null when
 * there is no database or no selected client. A static check decides whether a camera's name or id
 * matches a licensed device entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Data.Vo;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Modules.BaseModule.ViewModels;
using Modules.VoModule.ViewModels.Setup;
using Modules.VoModule.Views;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;

namespace Modules.VoModule.ViewModels
{
    /// <summary>
    /// The otoscopy test: the ear images stored in the module's sessions, each of which can be sent
    /// to DrumBeat.ai with the selected client's id and age.
    /// </summary>
    public class VoTestViewModel : BaseTestViewModel
    {
        private readonly VoModuleViewModel m_voModuleViewModel;
        private readonly ObservableCollection<VoImageViewModel> m_images = new ObservableCollection<VoImageViewModel>();

        public VoTestViewModel(IModuleController moduleController, VoModuleViewModel voModuleViewModel)
            : base(moduleController, TestId.VideoOtoscopy)
        {
            m_voModuleViewModel = voModuleViewModel;
            SendToDrumBeatCommand = new GenericManualCommand<VoImageViewModel>(SendToDrumBeat);
        }

        /// <summary>
        /// A camera may be used when its name or id contains one of the licensed device entries.
        /// </summary>
        public static bool IsValidDevice(string name, string id, IList<string> licensedDevices)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(id) || licensedDevices == null)
                return false;

            // Uses a case-insensitive substring match and skips empty entries; e.g. the entry
            // "cam" accepts the name "USB Cam 2".
            return licensedDevices.Any(d => !string.IsNullOrEmpty(d) &&
                                            (name.IndexOf(d, StringComparison.OrdinalIgnoreCase) >= 0 || id.IndexOf(d, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        public IObservableCollection<VoImageViewModel> Images => m_images;

        public GenericManualCommand<VoImageViewModel> SendToDrumBeatCommand { get; }

        private void SendToDrumBeat(VoImageViewModel image)
        {
            IClient client = m_moduleController.Database?.SelectedClient;
            m_voModuleViewModel.DrumBeatControl.SendDrumBeatImage(image, client?.ClientId?.ToString(), GetAge(client?.DateOfBirth));
        }

        /// <summary>
        /// Age in whole years, or null without a date of birth.
        /// </summary>
        private static string GetAge(DateTime? dateOfBirth)
        {
            if (dateOfBirth == null)
                return null;

            DateTime today = DateTime.Today;
            int years = today.Year - dateOfBirth.Value.Year;
            // Drops a year when this year's birthday is still ahead; e.g. born 14 calendar years
            // ago with the birthday next month gives 13.
            if (dateOfBirth.Value.Date > today.AddYears(-years))
                years--;
            return years.ToString();
        }

        public override void Activate(bool resetTest = true)
        {
            base.Activate(resetTest);
            // Refills the images after the base activation, so the list matches the current
            // sessions when the test is shown.
            OnDataUpdated();
        }

        public override void OnDataUpdated()
        {
            // Creates fresh view models each time, so an image's AIDataStatus returns to its
            // default after every update.
            m_images.Clear();
            // Keeps the order of the sessions, then the order of the images within each VoDataSet.
            foreach (VoDataImage image in m_voModuleViewModel.Sessions.SelectMany(s => s.OfType<VoDataSet>()).SelectMany(d => d))
            {
                m_images.Add(new VoImageViewModel(image));
            }
        }

        protected override ISetup GenerateSetup() => new VoSetupViewModel(m_voModuleViewModel.Settings);

        protected override FrameworkElement GenerateView() => new VoTestView(this);
    }
}
