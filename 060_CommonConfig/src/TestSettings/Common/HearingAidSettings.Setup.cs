namespace Common.Config.TestSettings.Common
{
    public partial class HearingAidSettings
    {
        /// <summary>
        /// A change to one of the frequency lists is told as a change of that list, so a loaded
        /// preset saves itself (see OnPropertyChanged). A new hearing aid (the default one too)
        /// starts with the default frequencies a file without them gets (loading replaces them).
        /// </summary>
        public HearingAidSettings()
        {
            m_crossoverFrequencies.CollectionChanged += OnCollectionChanged;
            m_hfaFrequencies.CollectionChanged += OnCollectionChanged;
            m_agcTestFrequencies.CollectionChanged += OnCollectionChanged;
            OnDeserialized(default);
        }
    }
}
