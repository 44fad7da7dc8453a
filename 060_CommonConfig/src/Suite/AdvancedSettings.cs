using Common.Config.Attributes;

namespace Common.Config.Suite
{
    /// <summary>
    /// Program behaviour for advanced users: update checks, extra command line arguments, and
    /// whether a click that selects a plot point is consumed by the plot.
    /// </summary>
    public class AdvancedSettings : Settings
    {
        private bool m_checkForUpdates;
        private string m_commandLine;
        private bool m_consumePlotSelectionMouseClick;
        private double m_journalZoom = 1;

        public bool CheckForUpdates
        {
            get => m_checkForUpdates;
            set => SetProperty(value, ref m_checkForUpdates);
        }

        public string CommandLine
        {
            get => m_commandLine;
            set => SetProperty(value, ref m_commandLine);
        }

        public bool ConsumePlotSelectionMouseClick
        {
            get => m_consumePlotSelectionMouseClick;
            set => SetProperty(value, ref m_consumePlotSelectionMouseClick);
        }

        /// <summary>The zoom of the journal editor's text, 1 for normal size.</summary>
        [DoNotShow]
        public double JournalZoom
        {
            get => m_journalZoom;
            set => SetProperty(value, ref m_journalZoom);
        }
    }
}
