/*
 * Keeps the native meter pointer passed to its constructor, backing the streaming interface it
 * implements.
 */
using Common.Interfaces.Hardware;
using Common.Interfaces.Enums;

internal partial class SplMeterStreaming : ISplMeterStreaming
{
    private unsafe CSPLMeter* m_splMeter;

    /// <param name="splMeter"></param>
    public unsafe SplMeterStreaming(CSPLMeter* splMeter)
    {
        m_splMeter = splMeter;
    }
}
