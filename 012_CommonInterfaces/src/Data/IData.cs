namespace Common.Interfaces.Data
{
    /// <summary>Base of every data object.</summary>
    public interface IData
    {
    }
}
