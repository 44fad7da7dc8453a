/*
 * Event data for the power button's pressed state, fixed at construction.
 */
using System;

namespace WelvoVex
{
    public class PowerButtonEventArgs : EventArgs
    {
        public bool Pressed { get; private set; }

        public PowerButtonEventArgs(bool pressed)
        {
            Pressed = pressed;
        }
    }
}
