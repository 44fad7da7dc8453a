namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// Tells that the window of a view model was shown (true) or closed (false).
    /// </summary>
    public delegate void WindowShownDelegate(object viewModel, bool shown);
}
