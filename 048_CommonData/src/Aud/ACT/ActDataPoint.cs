/*
 * One ACT trial: the contrast level presented, whether it was heard, and whether the curve counts
 * it as the scored level.
 */
using Common.Data.Helpers;

namespace Common.Data.Aud.ACT;

public class ActDataPoint : ObservableData
{
    private int m_contrastLevel;
    private bool m_heard;
    private bool m_scored;

    public ActDataPoint() { }

    public ActDataPoint(int contrastLevel, bool heard)
    {
        this.ContrastLevel = contrastLevel;
        this.Heard = heard;
    }

    public int ContrastLevel
    {
        get { return m_contrastLevel; }
        set { SetProperty(value, ref m_contrastLevel); }
    }
    public bool Heard
    {
        get { return m_heard; }
        set { SetProperty(value, ref m_heard); }
    }

    /// <summary>
    /// Set by ActCurveData.SetScoredContrastLevel and read by GetScoredContrastLevel.
    /// </summary>
    public bool Scored
    {
        get { return m_scored; }
        set { SetProperty(value, ref m_scored); }
    }
}
