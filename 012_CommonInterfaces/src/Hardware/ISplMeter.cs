namespace Common.Interfaces.Hardware
{
    /// <summary>A sound level meter.</summary>
    public interface ISplMeter
    {
    }
}
