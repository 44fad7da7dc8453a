namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// The buttons a dialog can show and end with; the names are those of the localized button
    /// texts (EnumResources "Seldavex_MvvmTools_Interfaces_ButtonType_*"). None, the default, is the
    /// result of a dialog closed without a button.
    /// </summary>
    public enum ButtonType
    {
        None,
        Accept,
        Add,
        Apply,
        Both,
        Browse,
        Cancel,
        Change,
        Clear,
        ClearAll,
        Close,
        Continue,
        Create,
        Delete,
        Exit,
        Export,
        Hide,
        Import,
        Information,
        Left,
        Load,
        Login,
        Modify,
        New,
        No,
        OK,
        Open,
        Refresh,
        Remove,
        Right,
        Save,
        SaveAs,
        Select,
        SetAsDefault,
        Setup,
        Show,
        Skip,
        SkipAll,
        Start,
        Stop,
        View,
        Yes,
        YesOkAndNew,
        OkNo,
        CancelClose,
        OK_Go,
        Cancel_Exit,
        SelectAll,
        SelectNone,
        ExportSettings,
        ImportSettings,
        ImportFinish
    }

    public static class ButtonTypeExtensions
    {
        /// <summary>
        /// True for a button that goes on with the dialog's action; None and the buttons that
        /// dismiss it (Cancel, No, Close, Exit) are not OK.
        /// </summary>
        public static bool IsOK(this ButtonType buttonType)
        {
            switch (buttonType)
            {
                case ButtonType.None:
                case ButtonType.Cancel:
                case ButtonType.No:
                case ButtonType.Close:
                case ButtonType.Exit:
                case ButtonType.CancelClose:
                case ButtonType.Cancel_Exit:
                    return false;
                default:
                    return true;
            }
        }
    }
}
