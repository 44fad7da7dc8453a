namespace Common.Interfaces.Core.Common
{
    /// <summary>A block of streamed samples.</summary>
    public struct SampleStreamPoint
    {
    }
}
