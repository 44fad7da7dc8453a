using System;

namespace WelvoVex
{
    /// <summary>
    /// A knob moved: index 0 is the left knob, 1 the right one.
    /// </summary>
    public class KnobEventArgs : EventArgs
    {
        public int Index { get; private set; }
        public int Value { get; private set; }

        public KnobEventArgs(int index, int value)
        {
            Index = index;
            Value = value;
        }
    }
}
