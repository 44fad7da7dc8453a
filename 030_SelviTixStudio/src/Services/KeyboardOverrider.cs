/*
 * Holds optional key and command override callbacks plus two switches for an input pipeline, and
 * lets callers take a snapshot of that configuration and put it back later.
 */
using System;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace SelviTix.Studio.Services
{
    public class KeyboardOverrider : IKeyboardOverrider
    {
        public bool Disable { get; set; }

        public Func<KeyEvent, bool, bool?> OverridePreviewKeyDown { get; set; }
        public Func<KeyEvent, bool?> OverridePreviewKeyUp { get; set; }
        public Func<KeyEvent, bool, bool?> OverrideKeyDown { get; set; }
        public Func<KeyEvent, bool?> OverrideKeyUp { get; set; }
        public Func<Commands, bool?> OverrideCommand { get; set; }

        public bool PreviewMode { get; set; } = true;

        /// <summary>
        /// Hands back what CloneHelper produces instead of this instance, so the snapshot is a
        /// separate object from the live overrider.
        /// </summary>
        public object SaveState()
        {
            //Create a copy when saving state.
            return Seldavex.MvvmTools.Helpers.Implementations.CloneHelper.Clone<KeyboardOverrider>(this);
        }

        public void RestoreState(object state)
        {
            // Anything other than a KeyboardOverrider, including null, is ignored and leaves the
            // current callbacks and flags as they are.
            if (state is KeyboardOverrider overrider)
                Seldavex.MvvmTools.Helpers.Implementations.CloneHelper.Clone(overrider, this);
        }
    }
}
