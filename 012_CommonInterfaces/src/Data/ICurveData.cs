namespace Common.Interfaces.Data
{
    /// <summary>
    /// One curve of measured data.
    /// </summary>
    public interface ICurveData : IData
    {
    }
}
