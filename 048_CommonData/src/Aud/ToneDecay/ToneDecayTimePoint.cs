/*
 * One time sample of a tone decay point: time, level, whether the button is down and whether the
 * signal is presented, each with change notification.
 */
using Common.Data.Helpers;

namespace Common.Data.Aud.ToneDecay
{
    public class ToneDecayTimePoint:ObservableData
    {

        public ToneDecayTimePoint() { }

        /// <summary>
        /// Fields start at zero and false, which a new sample reports until they are set.
        /// </summary>
        private int m_time;
        private int m_level;
        private bool m_isButtonDown;
        private bool m_isSignalPresented;

        public int Time
        {
            get => m_time;
            set
            {
                // Each setter ignores writes once m_isReadOnly is set and returns early on an
                // equal value, so OnPropertyChanged fires only for actual changes; the other three
                // properties repeat this.
                if (m_isReadOnly) return;
                if (value == m_time) return;
                m_time = value;
                OnPropertyChanged();
            }
        }

        public int Level
        {
            get => m_level;
            set
            {
                if (m_isReadOnly) return;
                if (value == m_level) return;
                m_level = value;
                OnPropertyChanged();
            }
        }

        public bool IsButtonDown
        {
            get => m_isButtonDown;
            set
            {
                if (m_isReadOnly) return;
                if (value == m_isButtonDown) return;
                m_isButtonDown = value;
                OnPropertyChanged();
            }
        }

        public bool IsSignalPresented
        {
            get => m_isSignalPresented;
            set
            {
                if (m_isReadOnly) return;
                if (value == m_isSignalPresented) return;
                m_isSignalPresented = value;
                OnPropertyChanged();
            }
        }

    }
}
