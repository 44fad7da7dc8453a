/*
 * Holds an ACT curve: ordered ActDataPoint trials plus an NCL value and a false-alarm count, each
 * raising change notification through SetProperty. SetScoredContrastLevel flags which heard trial
 * counts as the score, and GetScoredContrastLevel reads it back. Clone copies both fields and
 * deep-copies every point into a new curve on the same Dispatcher.
 */
using System.Linq;
using System.Windows.Threading;
using Common.Data.Aud.Common;
using Newtonsoft.Json;

namespace Common.Data.Aud.ACT;

[JsonObject]
public class ActCurveData : BaseAudiometryCurveData<ActDataPoint>
{
    private double? m_nCL;
    private int? m_falseAlarms;

    public ActCurveData() { }

    internal ActCurveData(Dispatcher dispatcher)
        : base(dispatcher) { }

    public double? NCL
    {
        get { return m_nCL; }
        set
        {
            // A NaN NCL is stored as null, so readers only ever see a number or no value.
            if (value != null && double.IsNaN(value.Value))
            {
                value = null;
            }
            SetProperty(value, ref m_nCL);
        }
    }

    public int? FalseAlarms
    {
        get { return m_falseAlarms; }
        set { SetProperty(value, ref m_falseAlarms); }
    }

    public void SetScoredContrastLevel(int? contrastLevel)
    {
        var previousPoint = default(ActDataPoint);

        foreach (var point in this)
        {
            // Only a heard trial whose level rose from the previous trial is updated; the first
            // trial and all others keep their Scored flag. Example: levels 3 then 5 (heard),
            // contrastLevel 5 sets Scored true; null clears it.
            if (point.Heard && previousPoint != null && previousPoint.ContrastLevel < point.ContrastLevel)
            {
                point.Scored = point.ContrastLevel == contrastLevel;
            }

            previousPoint = point;
        }
    }

    public int? GetScoredContrastLevel()
    {
        return this.FirstOrDefault(p => p.Scored)?.ContrastLevel;
    }

    public override object Clone()
    {
        var target = new ActCurveData(this.Dispatcher);
        SetClone(target);

        // Backing fields are assigned directly, so the clone raises no change notifications for
        // them.
        target.m_nCL = this.m_nCL;
        target.m_falseAlarms = this.m_falseAlarms;

        var points = this.ToList();

        foreach (var item in points)
        {
            target.Add((ActDataPoint)item.Clone());
        }

        return target;
    }
}
