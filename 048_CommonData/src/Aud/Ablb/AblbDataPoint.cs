/*
 * Holds a frequency with a left and a right level; each setter drops the write while m_isReadOnly
 * is set.
 */
using Common.Data.Helpers;

namespace Common.Data.Aud.Ablb;

public class AblbDataPoint : ObservableData
{
    private int m_levelLeft;
    private int m_levelRight;
    private int m_frequency;

    public int LevelLeft
    {
        get { return m_levelLeft; }
        set
        {
            // The write is ignored with no error and no notification, so a caller cannot tell it
            // had no effect.
            if (m_isReadOnly)
            {
                return;
            }

            SetProperty(value, ref m_levelLeft);
        }
    }

    public int LevelRight
    {
        get { return m_levelRight; }
        set
        {
            if (m_isReadOnly)
            {
                return;
            }

            SetProperty(value, ref m_levelRight);
        }
    }

    public int Frequency
    {
        get { return m_frequency; }
        set
        {
            if (m_isReadOnly)
            {
                return;
            }

            SetProperty(value, ref m_frequency);
        }
    }
}
