/*
 * Builds the printable audiometry table. It holds one line view model for each audiometry curve,
 * plus a second line for each curve that has masked values, laid out over a chosen list of
 * frequencies. That list comes, in order of priority, from the static ShowOnlyTestedFrequencies
 * switch, from the static ShowOnlyFrequencies array, or from SelectedFrequencyRange, where Default
 * is worked out from the data. UpdateAudiogramCurves rebuilds everything and runs on Load, on an
 * earside change, on a range change and on each Sessions assignment. Because both switches are
 * static, setting one affects every table element on its next update.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Audiometry;
using Common.Print.Views.Aud.Audiometry.Settings;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.Audiometry
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintAudiometryTableViewModel : PrintElementEarsideViewModel
    {
        /// <summary>
        /// Rebuilt from scratch on each update, and the view reads it through TableLines.
        /// </summary>
        private readonly IObservableCollection<PrintAudiometryTableLineViewModel> m_tableLines = new AsyncObservableCollection<PrintAudiometryTableLineViewModel>();
        #region Private Fields

        private IList<int> m_frequencies = new List<int>();

        private AudiometryGeneralSettings m_audiometryGeneralSettings;

        private ISession m_audSession;

        #endregion

        private PrintAudiometryTableView m_printAudiometryTableView;

        /// <summary>
        /// Shared by all instances and built once from AudConstants.AllFrequencies, and every
        /// frequency range below is a filter of this list.
        /// </summary>
        private static readonly List<int> m_allFrequencies = AudConstants.AllFrequencies.ToList();

        public PrintAudiometryTableViewModel()
        {
            Name = Localization.Properties.PrintModuleResources.AUDAudiogramTableHeader;
            GroupId = Data.Enums.PrintElementGroupId.Aud;
            HasFontSize = true;
            HasHorizontalAlignment = true;
            // Starting list before any data has been read: every frequency up to 8000.
            Frequencies = m_allFrequencies.Where(n => n <= 8000).ToList();
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public override double? DefaultHeight =>  275;

        /// <summary>
        /// Static, so it changes the frequency choice of every table element, and it takes priority
        /// over ShowOnlyFrequencies.
        /// </summary>
        public static bool ShowOnlyTestedFrequencies { get; set; }

        public static int[] ShowOnlyFrequencies { get; set; }

        public override bool Load(bool printing)
        {
            base.Load(printing);

            m_printAudiometryTableView = new PrintAudiometryTableView(this);

            Content = m_printAudiometryTableView;
            m_audiometryGeneralSettings = SettingsManager.GetSetting<AudSettings>().AudiometryGeneralSettings;

            UpdateAudiogramCurves();

            // False is returned only when no content view is set, and the settings view is added
            // only when not printing.
            if (Content != null)
            {
                if (!printing)
                {
                    SettingsView = new PrintAudiometryTableSettingsView(this);
                }

                return true;
            }

            return false;
        }

        public IList<PrintAudiometryTableLineViewModel> TableLines => m_tableLines;

        public AudiometryGeneralSettings AudiometryGeneralSettings => m_audiometryGeneralSettings;

        protected override void OnEarsideChanged()
        {
            UpdateAudiogramCurves();
        }

        private void UpdateAudiogramCurves()
        {
            // Cleared before the data checks, so a missing session or data set leaves an empty
            // table rather than the old lines.
            m_tableLines.Clear();

            // Only the first data set with the audiometry test id is used, and if it is missing or
            // of another type the update stops.
            var audiometryDataSet = m_audSession?.FirstOrDefault(n => n.TestId == TestId.Audiometry) as AudiometryDataSet;

            if (audiometryDataSet == null)
            {
                return;
            }
            
            if (ShowOnlyTestedFrequencies)
            {
                Frequencies = PrintAudiogramViewModel.DetectFrequencies(audiometryDataSet);
            }
            else if (ShowOnlyFrequencies != null)
            {
                Frequencies = ShowOnlyFrequencies;
            }
            else
            {
                // Default means the range is detected from the data, and a detected value of
                // Default still ends up on the standard list below.
                var frequencyRange = this.SelectedFrequencyRange;

                if (frequencyRange == FrequencyRange.Default)
                {
                    frequencyRange = PrintAudiogramViewModel.DetectFrequencyRange(audiometryDataSet);
                }

                switch (frequencyRange)
                {
                case FrequencyRange.Default:
                case FrequencyRange.Standard:
                    Frequencies = m_allFrequencies.Where(n => n <= 8000).ToList();
                    break;
                case FrequencyRange.Extended:
                    // The filter includes 8000 itself, so that frequency appears in both the
                    // standard and the extended lists.
                    Frequencies = m_allFrequencies.Where(n => n >= 8000).ToList();
                    break;
                case FrequencyRange.Mid:
                    // Mid and High both start from the standard list and append the extra
                    // frequencies from AudConstants.
                    var midFrequencies = m_allFrequencies.Where(n => n <= 8000).ToList();

                    void AddIfExists(IList<int> frequencies, int[] newFrequencies)
                    {
                        foreach (var f in newFrequencies)
                        {
                            // When the range was detected because Default is selected, an extra
                            // frequency is added only if some point of some curve has it. An
                            // explicitly chosen range adds all of them. For example, with Mid
                            // chosen every MidFrequencies entry is appended, but with Default
                            // detected as Mid a mid frequency that no curve measured is left out.
                            if (SelectedFrequencyRange == FrequencyRange.Default)
                            {
                                var exists = audiometryDataSet.Any(n => n.Any(m => m.Frequency == f));
                                
                                if (exists)
                                {
                                    frequencies.Add(f);
                                }
                            }
                            else
                            {
                                frequencies.Add(f);
                            }
                        }
                    }

                    AddIfExists(midFrequencies, AudConstants.MidFrequencies);
                    Frequencies = midFrequencies;

                    break;
                case FrequencyRange.High:
                    var highFrequencies = m_allFrequencies.Where(n => n <= 8000).ToList();

                    // Applies the same rule as AddIfExists, this time to HighFrequencies.
                    void AddIfExists2(IList<int> frequencies, int[] newFrequencies)
                    {
                        foreach (var f in newFrequencies)
                        {
                            if (SelectedFrequencyRange == FrequencyRange.Default)
                            {
                                var exists = audiometryDataSet.Any(n => n.Any(m => m.Frequency == f));
                                
                                if (exists)
                                {
                                    frequencies.Add(f);
                                }
                            }
                            else
                            {
                                frequencies.Add(f);
                            }
                        }
                    }

                    AddIfExists2(highFrequencies, AudConstants.HighFrequencies);
                    Frequencies = highFrequencies;
                    break;
                }
            }

            // With Both every curve is shown; otherwise only curves for the current ear. OrderBy
            // keeps lines in earside order regardless of data set order.
            foreach (var curve in audiometryDataSet.Where(n => n.Earside == m_earside || m_earside == Earside.Both)
                .OrderBy(n => n.Earside))
            {
                // Each line receives the current frequency list and whether the earside is Both.
                // The last argument is false here and true for the extra line added when the curve
                // HaveMasked.
                m_tableLines.Add(new PrintAudiometryTableLineViewModel(curve, m_frequencies,
                    m_earside == Earside.Both, false));

                if (curve.HaveMasked)
                {
                    m_tableLines.Add(new PrintAudiometryTableLineViewModel(curve, m_frequencies,
                        m_earside == Earside.Both, true));
                }
            }
        }

        private FrequencyRange m_frequencyRange;


        [JsonProperty]
        public FrequencyRange SelectedFrequencyRange
        {
            get => m_frequencyRange;
            set
            {
                // Only an actual change of the range triggers a rebuild.
                if (SetProperty(value, ref m_frequencyRange))
                {
                    UpdateAudiogramCurves();
                }
            }
        }

        public override IList<Interfaces.Data.ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;

                if (Sessions != null)
                {
                    // When null is assigned, the aud session found earlier is kept.
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == Interfaces.Enums.ModuleId.Aud);
                }

                UpdateAudiogramCurves();
            }
        }

        public IList<int> Frequencies
        {
            get => m_frequencies;
            private set
            {
                // For lists and arrays Equals compares references, so a newly built list raises
                // PropertyChanged even when it holds the same frequencies, while reassigning the
                // same ShowOnlyFrequencies array does not.
                if (Equals(value, m_frequencies))
                {
                    return;
                }
                
                m_frequencies = value;
                OnPropertyChanged();
            }
        }
    }
}
