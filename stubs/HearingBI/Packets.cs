// Stand-in for the HearingBI packet types (see HBIControl.cs).
using System;

namespace HearingBI
{
    public enum DataTypes
    {
        Data = 1,
        Hardware = 2
    }

    /// <summary>One upload: its kind and its compressed payload.</summary>
    public class BinaryPacket
    {
        public DataTypes DataType { get; set; }

        public byte[] Data { get; set; }
    }
}

namespace HearingBI.DTO
{
    /// <summary>The header every payload starts with.</summary>
    public class BinaryPacketHeader
    {
        public Guid Guid;
        public DateTime CreatedDate;
        public int DataType;
    }
}
