namespace Common.Interfaces.ModuleInterface
{
    /// <summary>
    /// Handles the keys of a module or test: true handled, false refused, null not handled.
    /// </summary>
    public interface IKeyboardHandler
    {
        bool? HandlePreviewKeyDown(KeyEvent keyEvent, bool repeat);

        bool? HandleKeyDown(KeyEvent keyEvent, bool repeat);

        bool? HandlePreviewKeyUp(KeyEvent keyEvent);

        bool? HandleKeyUp(KeyEvent keyEvent);

        IKeyboardModifierSource KeyboardModifierSource { get; }
    }
}
