namespace Hardware.SplMeters
{
    /// <summary>
    /// Rest of SplMeter: the native meter device is made with the meter and freed on dispose; the
    /// settings go to it before it connects.
    /// </summary>
    public partial class SplMeter
    {
        public unsafe SplMeter()
        {
            m_splMeter = (CSPLMeterDevice*)NativeHeap.New(sizeof(CSPLMeterDevice));
            m_information = new SplMeterInformation(GetSplMeter()) { Connect = Connect };
            m_streaming = new SplMeterStreaming(GetSplMeter());
        }

        private unsafe void PrepareSettings()
        {
            var settings = (LarsonDavis800BSettings)GetSettings();
            m_splMeter->SetPort(settings.ComportName, settings.TimeOut, settings.CommandDelay);
            m_splMeter->SetAveraging(settings.AverageTime, settings.AverageSamples, settings.ReadingSpeed);
            m_splMeter->SetFilters((int)settings.PeakFilter, (int)settings.BroadbandWeighting);
        }

        private unsafe void DisposeInternal()
        {
            if (m_splMeter == null)
                return;

            GetSplMeter()->Disconnect();
            NativeHeap.Delete(m_splMeter, sizeof(CSPLMeterDevice));
            m_splMeter = null;
        }
    }
}
