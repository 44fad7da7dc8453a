/*
 * Checks in the background for newer releases of the application and exposes the best match for
 * binding. The constructor reads the suite's check-for-updates setting, then loads its own opt-in
 * settings (enabled flag, beta preferences and feed URLs) from UpdateManager.dat. Start launches a
 * task that tries each feed URL in turn until one returns parseable JSON. It then hands the list
 * to SetUpdateInformation on the UI dispatcher, which filters the list and picks the newest entry.
 * Assigning UpdateInformation raises notifications for IsUpdateAvailable and VersionText, and
 * StartUpdate opens the chosen entry's update page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Common.Interfaces.Configuration;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// One feed entry, filled by Json.NET; the JsonProperty attributes let the private setters be
    /// populated.
    /// </summary>
    public class UpdateInformation
    {
        [JsonProperty]
        public Version Version { get; private set; }

        [JsonProperty]
        public string ShowVersion { get; private set; }

        [JsonProperty]
        public bool IsBeta { get; private set; }

        [JsonProperty]
        public bool IsClosedBeta { get; private set; }

        [JsonProperty]
        public string UpdatePageUrl { get; private set; }

        [JsonProperty]
        public string SetupPackageUrl { get; private set; }

        [JsonProperty]
        public string SetupPackageHash { get; private set; }

        [JsonProperty]
        public string Description { get; private set; }
    }

    /// <summary>
    /// Opt-in serialization limits the settings file to the JsonProperty members: IsEnabled (stored
    /// as "Enabled"), UpdateToBeta, UpdateToClosedBeta and UpdateUrl.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal class UpdateManager : PropertyChangeHelper
    {
        #region Private Fields

        /// <summary>
        /// Maximum wait per feed URL, 7000 ms.
        /// </summary>
        private const int c_timeout = 1000 * 7;

        private bool m_isEnabled = true;

        private bool m_updateAvailable;

        private UpdateInformation m_updateInformation;

        private readonly IConfiguration m_configuration;

        #endregion

        #region Constructor

        public UpdateManager(IConfiguration configuration, bool start = false)
        {
            m_configuration = configuration;

            m_isEnabled = m_configuration.SettingsManager.GetSetting<Common.Config.Suite.SuiteSettings>().AdvancedSettings.CheckForUpdates;
            if (m_isEnabled == false)
            {
                // if not enabled, no need to proceed
                return;
            }

            // The protected data path is only tried when loading from the data path returns false.
            var isloaded = Common.SuiteTools.JsonTools.Load(this, Path.Combine(m_configuration.DataPath, "UpdateManager.dat")) ||
                           Common.SuiteTools.JsonTools.Load(this, Path.Combine(m_configuration.ProtectedDataPath, "UpdateManager.dat"));
            if (isloaded == false)
            {
                // most likely an invalid or corrupt settings file, disabling it is safest
                m_isEnabled = false;
            }

            // IsEnabled also requires a non-empty UpdateUrl list, so a settings file without URLs
            // leaves the manager inert.
            if (IsEnabled & start)
            {
                Start();
            }
        }

        #endregion

        #region Public Properties

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        [JsonProperty("Enabled")]
        public bool IsEnabled
        {
            // For example, m_isEnabled true with UpdateUrl null gives false, and Start then
            // returns immediately.
            get { return m_isEnabled && UpdateUrl != null && UpdateUrl.Count > 0; }
            set { m_isEnabled = value; }
        }

        [JsonProperty]
        public bool UpdateToBeta { get; set; }

        [JsonProperty]
        public bool UpdateToClosedBeta { get; set; }

        [JsonProperty]
        private IList<string> UpdateUrl { get; set; }

        #endregion

        #region Public Methods

        public bool StartUpdate()
        {
            Uri pageUri;
            // Only an absolute http or https URL is opened; a missing entry, a relative URL or any
            // other scheme returns false without launching anything.
            if (UpdateInformation?.UpdatePageUrl == null ||
                Uri.TryCreate(UpdateInformation.UpdatePageUrl, UriKind.Absolute, out pageUri) == false ||
                (pageUri.Scheme != Uri.UriSchemeHttp && pageUri.Scheme != Uri.UriSchemeHttps))
            {
                return false;
            }

            return Process.Start(pageUri.AbsoluteUri) != null;
        }

        public void Start()
        {
            if (IsEnabled == false)
            {
                return;
            }

            // The task is neither stored nor awaited, so results arrive only through
            // UpdateInformation.
            var task = new Task(DownloadTask);
            task.Start();
        }

        #endregion

        #region Public Properties

        public bool IsUpdateAvailable
        {
            get { return m_updateAvailable; }
            set { SetProperty(value, ref m_updateAvailable); }
        }

        public void SetUpdateInformation(IList<UpdateInformation> updateInfos)
        {
            // Keeps newer versions, plus a non-beta entry of the running version when the running
            // build is a pre-release. For example, running 2.1 pre-release keeps a final 2.1. A
            // null input stays null down to UpdateInformation.
            IList<UpdateInformation> fullInfoList = updateInfos?
                .Where(i => i.Version > m_configuration.Version ||
                            (i.Version == m_configuration.Version && i.IsBeta == false && m_configuration.IsPreRelease))
                .OrderByDescending(i => i.Version).ToList();

            if (UpdateToClosedBeta == false)
            {
                fullInfoList = fullInfoList?.Where(i => i.IsClosedBeta == false).ToList();
            }

            // Beta entries survive when the running build is a pre-release or UpdateToBeta is set.
            if (m_configuration.IsPreRelease == false && UpdateToBeta == false)
            {
                fullInfoList = fullInfoList?.Where(i => i.IsBeta == false).ToList();
            }

            // Because of the descending sort, this is the newest remaining version, or null if
            // none remain.
            UpdateInformation = fullInfoList?.FirstOrDefault();
        }

        public UpdateInformation UpdateInformation
        {
            get { return m_updateInformation; }
            set
            {
                // The follow-up notifications are raised only when SetProperty reports a change.
                if (SetProperty(value, ref m_updateInformation))
                {
                    IsUpdateAvailable = m_updateInformation != null;
                    OnPropertyChanged(nameof(VersionText));
                }
            }
        }

        public string VersionText
        {
            get
            {
                if (UpdateInformation?.Version != null)
                {
                    // ShowVersion wins over the numeric version. A suffix is added only if the
                    // text contains neither BETA nor RELEASE, ignoring case, and closed beta takes
                    // precedence over beta. For example, "3.0" marked IsBeta becomes "3.0 BETA",
                    // while "3.0 beta 2" is left unchanged.
                    string versionText = UpdateInformation.ShowVersion ?? UpdateInformation.Version.ToString();

                    if (versionText.IndexOf("BETA", StringComparison.InvariantCultureIgnoreCase) == -1 &&
                        versionText.IndexOf("RELEASE", StringComparison.InvariantCultureIgnoreCase) == -1)
                    {
                        if (UpdateInformation.IsClosedBeta)
                        {
                            versionText += " CLOSED BETA";
                        }
                        else if (UpdateInformation.IsBeta)
                        {
                            versionText += " BETA";
                        }
                    }

                    return versionText;
                }
                return null;
            }
        }

        #endregion

        #region Private Methods

        private void DownloadTask()
        {
            try
            {
                // The thread runs at lowest priority while downloading. It is reset to Normal
                // before dispatching and again in finally, because the pool thread is reused
                // afterwards.
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;

                // The first URL that yields a non-null list wins, and later URLs are not tried.
                foreach (string url in UpdateUrl)
                {
                    IList<UpdateInformation> updateInfo = DownloadUpdateInformation(url);
                    if (updateInfo != null)
                    {
                        Thread.CurrentThread.Priority = ThreadPriority.Normal;

                        // Invoke blocks until SetUpdateInformation has run on the UI thread;
                        // without a current Application nothing is set.
                        Application.Current?.Dispatcher?.Invoke(() => { SetUpdateInformation(updateInfo); });
                        break;
                    }
                }
            }
            finally
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
            }
        }

        private IList<UpdateInformation> DownloadUpdateInformation(string url)
        {
            try
            {
                string text = null;
                using (var webClient = new WebClient())
                {
                    Task<string> task = webClient.DownloadStringTaskAsync(url);

                    // On timeout the method gives up on this URL, and the WebClient is disposed on
                    // leaving the using block.
                    if (task.Wait(c_timeout) == false)
                    {
                        return null;
                    }
                    text = task.Result;
                }

                // An empty response counts as a failure, so the caller moves on to the next URL.
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }

                try
                {
                    // The response is first read as a JSON array. A single object makes this
                    // throw, so it falls through to the single-object form below, which is wrapped
                    // in a one-item list.
                    var top = new List<UpdateInformation>();
                    JsonConvert.PopulateObject(text, top);

                    return top;
                }
                catch
                {
                    // Continue
                }

                try
                {
                    var top = new UpdateInformation();
                    JsonConvert.PopulateObject(text, top);

                    return new List<UpdateInformation> { top };
                }
                catch
                {
                    // Continue
                }

            }
            catch
            {
                // Continue
            }
            // Network, timeout and parse failures all end here, and null tells DownloadTask to try
            // the next URL.
            return null;
        }
        #endregion
    }
}
