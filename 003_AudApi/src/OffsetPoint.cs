/*
 * Serializable record of a frequency with an offset and its min and max bounds; the constructor
 * stores all four as given without checking that the offset lies between them.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace AudApi
{
  [DataContract]
  public class OffsetPoint
  {
    public OffsetPoint(int frequency, double offset, double min, double max)
    {
      Frequency = frequency;
      Offset = offset;
      Min = min;
      Max = max;
    }

    [DataMember]
    public int Frequency { [OperationContract] get; set; }

    [DataMember]
    public double Offset { [OperationContract] get; set; }

    [DataMember]
    public double Min { [OperationContract] get; set; }

    [DataMember]
    public double Max { [OperationContract] get; set; }
  }
}
