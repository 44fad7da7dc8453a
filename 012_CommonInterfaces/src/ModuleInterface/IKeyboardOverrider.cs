using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>
    /// Key and command handlers that go before the module's own; a null result means "not handled".
    /// </summary>
    public interface IKeyboardOverrider
    {
        bool Disable { get; set; }

        Func<KeyEvent, bool, bool?> OverridePreviewKeyDown { get; set; }

        Func<KeyEvent, bool?> OverridePreviewKeyUp { get; set; }

        Func<KeyEvent, bool, bool?> OverrideKeyDown { get; set; }

        Func<KeyEvent, bool?> OverrideKeyUp { get; set; }

        Func<Commands, bool?> OverrideCommand { get; set; }

        /// <summary>Whether keys are handled in the preview (tunnelling) events.</summary>
        bool PreviewMode { get; set; }

        object SaveState();

        void RestoreState(object state);
    }
}
