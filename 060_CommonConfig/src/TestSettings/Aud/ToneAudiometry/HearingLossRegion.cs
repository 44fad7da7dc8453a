/*
 * Describes one labelled band of levels between a start and a stop value, with a fill colour and a
 * font colour, and raises change notifications through PropertyChangeHelper. Only Description is
 * stored. LocalizedDescription is a JSON-ignored view of it, resolved through SuiteProps, and its
 * change notification is raised whenever Description changes.
 */
using System.ComponentModel;
using System.Windows.Media;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class HearingLossRegion : PropertyChangeHelper
    {
        #region Fields

        private string m_description;
        private int m_startLevel;
        private int m_stopLevel;
        private Color m_color;
        private Color m_fontColor = Colors.White;

        #endregion Fields

        #region Constructors

        public HearingLossRegion()
        {
        }

        /// <summary>
        /// Copies all five fields from the source. The two Color fields are value types, so editing
        /// the copy does not touch the source.
        /// </summary>
        public HearingLossRegion(HearingLossRegion region)
        {
            m_description = region.m_description;
            m_startLevel = region.m_startLevel;
            m_stopLevel = region.m_stopLevel;
            m_color = region.m_color;
            m_fontColor = region.m_fontColor;
        }

        #endregion Constructors

        #region Properties

        public string Description
        {
            get => m_description;
            set
            {
                if (SetProperty(value, ref m_description))
                {
                    OnPropertyChanged(nameof(LocalizedDescription));
                }
            }
        }

        [JsonIgnore]
        public string LocalizedDescription
        {
            // Description is passed to SuiteProps.ResourceStringOrDefault as a resource key with a
            // null default. Writing this property stores the raw text as Description.
            get => SuiteProps.ResourceStringOrDefault(m_description, null);
            set => Description = value;
        }

        public int StartLevel
        {
            get => m_startLevel;
            set => SetProperty(value, ref m_startLevel);
        }

        public int StopLevel
        {
            get => m_stopLevel;
            set => SetProperty(value, ref m_stopLevel);
        }

        public Color Color
        {
            get => m_color;
            set => SetProperty(value, ref m_color);
        }

        public Color FontColor
        {
            get => m_fontColor;
            set => SetProperty(value, ref m_fontColor);
        }

        #endregion Properties
    }
}
