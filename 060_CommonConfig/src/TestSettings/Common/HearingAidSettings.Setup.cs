namespace Common.Config.TestSettings.Common
{
    public partial class HearingAidSettings
    {
        /// <summary>
        /// A change to one of the frequency lists is told as a change of that list, so a loaded
        /// preset saves itself (see OnPropertyChanged).
        /// </summary>
        public HearingAidSettings()
        {
            m_crossoverFrequencies.CollectionChanged += OnCollectionChanged;
            m_hfaFrequencies.CollectionChanged += OnCollectionChanged;
            m_agcTestFrequencies.CollectionChanged += OnCollectionChanged;
        }
    }
}
