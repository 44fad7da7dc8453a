/*
 * Holds an occlusion effect curve as two probe point arrays and derives IsEmpty from both. Each
 * setter raises IsEmpty only when SetProperty reports a change, so bound views see emptiness
 * update.
 */
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Newtonsoft.Json;

namespace Common.Data.Rem.OcclusionEffect
{
  public class OcclusionCurveData : BaseRemCurveData
  {
    private ProbePoint[] m_reurPoints;
    private ProbePoint[] m_reorPoints;

    /// <summary>
    /// True when both arrays are null or zero-length, so a single non-empty array makes it false.
    /// </summary>
    public bool IsEmpty => (m_reurPoints == null || m_reurPoints.Length == 0) &&
                           (m_reorPoints == null || m_reorPoints.Length == 0);

    /// <summary>
    /// Assigns through the setters rather than the fields, so the arrays and IsEmpty raise
    /// notifications.
    /// </summary>
    public void Clear()
    {
      ReurPoints = null;
      ReorPoints = null;
    }

    public ProbePoint[] ReurPoints
    {
      get => m_reurPoints;
      set
      {
        if (SetProperty(value, ref m_reurPoints))
          OnPropertyChanged(nameof(IsEmpty));
      }
    }

    public ProbePoint[] ReorPoints
    {
      get => m_reorPoints;
      set
      {
        if (SetProperty(value, ref m_reorPoints))
          OnPropertyChanged(nameof(IsEmpty));
      }
    }
  }
}
