/*
 * Serializable pair of an integer frequency and a double level, sent as a WCF data contract; the
 * parameterless constructor leaves both at zero.
 */
using System.Runtime.Serialization;

namespace AudApi
{
  [DataContract]
  public class AudDataPoint
  {
    public AudDataPoint()
    {
    }

    /// <summary>
    /// Stores both values as given, with no range checks.
    /// </summary>
    public AudDataPoint(int frequency, double level)
    {
      m_frequency = frequency;
      m_level = level;
    }

    [DataMember]
    public int Frequency
    {
      get { return m_frequency; }
      set { m_frequency = value; }
    }

    [DataMember]
    public double Level
    {
      get { return m_level; }
      set { m_level = value; }
    }

    private int m_frequency = 0;
    private double m_level = 0;
  }
}
