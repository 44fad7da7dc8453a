namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// A button shown at the bottom of a dialog; pressing it ends the dialog with its ButtonType.
    /// </summary>
    public class DialogButton
    {
        public DialogButton(ButtonType buttonType)
        {
            ButtonType = buttonType;
        }

        public ButtonType ButtonType { get; }
    }
}
