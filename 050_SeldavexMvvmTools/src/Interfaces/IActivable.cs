namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// Something switched on while it is shown, e.g. the view model of a side panel.
    /// </summary>
    public interface IActivable
    {
        bool IsActive { get; set; }
    }
}
