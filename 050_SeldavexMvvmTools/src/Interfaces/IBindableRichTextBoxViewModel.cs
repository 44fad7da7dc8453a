using System;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// The view model behind a rich text box that binds its document.
    /// </summary>
    public interface IBindableRichTextBoxViewModel
    {
        /// <summary>
        /// Run by the view after each edit of the bound document.
        /// </summary>
        Action TextChanged { get; }
    }
}
