namespace Common.Interfaces.Data
{
    /// <summary>
    /// One curve of real-ear data.
    /// </summary>
    public interface IRemCurveData : ICurveData
    {
    }
}
