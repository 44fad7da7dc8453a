namespace Common.Config.TestSettings.Vo
{
    /// <summary>
    /// Where and how ear images are sent to the DrumBeat.ai service: its address, the bearer key and
    /// an optional extra request header.
    /// </summary>
    public class DrumBeatSettings : Settings
    {
        private string m_url;
        private string m_apiKey;
        private string m_requestHeaderKey;
        private string m_requestHeaderValue;
        private bool m_selfSignedCertificate;

        public string URL
        {
            get => m_url;
            set => SetProperty(value, ref m_url);
        }

        public string APIKey
        {
            get => m_apiKey;
            set => SetProperty(value, ref m_apiKey);
        }

        public string RequestHeader_Key
        {
            get => m_requestHeaderKey;
            set => SetProperty(value, ref m_requestHeaderKey);
        }

        public string RequestHeader_Value
        {
            get => m_requestHeaderValue;
            set => SetProperty(value, ref m_requestHeaderValue);
        }

        public bool SelfSignedCertificate
        {
            get => m_selfSignedCertificate;
            set => SetProperty(value, ref m_selfSignedCertificate);
        }
    }
}
