using System;

namespace WelvoVex
{
    /// <summary>
    /// A patient response button changed: index 0 is PATIENT 1, index 1 is PATIENT 2.
    /// </summary>
    public class UsbPatientTriggerEventArgs : EventArgs
    {
        public int Index { get; private set; }
        public bool Pressed { get; private set; }

        public UsbPatientTriggerEventArgs(int index, bool pressed)
        {
            Index = index;
            Pressed = pressed;
        }
    }
}
