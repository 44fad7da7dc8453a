namespace Common.Interfaces.Core.RemHit
{
    /// <summary>An RMS value of a stream.</summary>
    public struct StreamRmsPoint
    {
    }
}
