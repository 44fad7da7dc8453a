/*
 * Suspends audiometer communication while equalizer values are changed, and refreshes the
 * equalizer response when updates resume.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Resources;
using Cores.AudCalibration.Views;
using Newtonsoft.Json;
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Access;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

#nullable enable

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// Helper class to suspend communication updates during equalizer updates.
    /// </summary>
    internal class EqSuspendUpdate : SuspendUpdate
    {
        /// <summary>
        /// Requires CalibrateEqualizerViewModel.Current to be set when constructed, since its
        /// Audiometer is passed to the base.
        /// </summary>
        public EqSuspendUpdate() : base(CalibrateEqualizerViewModel.Current.Audiometer)
        {
        }

        public override void ResumeUpdate()
        {
            base.ResumeUpdate();
            // The response is recalculated only if updates are no longer suspended after the base
            // resume.
            if (!IsUpdateSuspended)
                CalibrateEqualizerViewModel.Current.UpdateResponse();
        }
    }
}
