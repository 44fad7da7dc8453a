namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// The view model behind a rich text box that binds its document.
    /// </summary>
    public interface IBindableRichTextBoxViewModel
    {
    }
}
