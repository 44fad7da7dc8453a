using System;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// A dialog that asks for one text; Validator, when set, decides whether the text is accepted.
    /// </summary>
    public interface IInputBoxViewModel : IDialogViewModel
    {
        string Text { get; set; }
        string TextTitle { get; set; }
        Func<string, bool> Validator { get; set; }
    }
}
