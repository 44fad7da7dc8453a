namespace Common.Data.Rem.Common
{
    /// <summary>
    /// Data that carries an optional SII value.
    /// </summary>
    public interface IRemSII
    {
        double? SII { get; set; }
    }
}
