/*
 * Keeps the native meter pointer passed to its constructor, for the information interface it
 * implements.
 */
using Common.Interfaces.Hardware;

internal partial class SplMeterInformation : ISplMeterInformation
{
    private unsafe CSPLMeter* m_splMeter;

    /// <param name="splMeter"></param>
    public unsafe SplMeterInformation(CSPLMeter* splMeter)
    {
        m_splMeter = splMeter;
    }

}
