/*
 * Event data for an extended keyboard key: which key it is and whether it is pressed, both fixed
 * at construction.
 */
using System;

namespace WelvoVex
{
    public class ExtendedKeyboardKeyEventArgs : EventArgs
    {
        public EXTENDED_KEYBOARD_KEY Key { get; private set; }
        public bool Pressed { get; private set; }

        public ExtendedKeyboardKeyEventArgs(EXTENDED_KEYBOARD_KEY key, bool pressed)
        {
            Key = key;
            Pressed = pressed;
        }
    }
}
