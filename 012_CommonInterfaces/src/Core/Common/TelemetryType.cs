namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Kind of a telemetry item: a usage event, an exception report or a trace message.
    /// </summary>
    public enum TelemetryType
    {
        Event,
        Exception,
        Trace
    }
}
