// Stand-in for the camera layer (WDM/DirectShow video capture devices). It opens no device and
// enumerates none: it behaves as "no camera connected". Only the members that the project calls.
using System;
using System.Collections.Generic;

namespace WDM
{
    public class WdmDevice
    {
        /// <summary>
        /// A video capture device as listed by the system: its friendly name and device id.
        /// Two entries are equal when name and id are.
        /// </summary>
        public class WdmDeviceEnum
        {
            public WdmDeviceEnum()
            {
            }

            public WdmDeviceEnum(string name, string id)
            {
                Name = name;
                Id = id;
            }

            public string Name { get; set; }

            public string Id { get; set; }

            public bool Equals(string name, string id)
            {
                return string.Equals(Name, name, StringComparison.OrdinalIgnoreCase) && string.Equals(Id, id, StringComparison.OrdinalIgnoreCase);
            }

            public override bool Equals(object obj)
            {
                return obj is WdmDeviceEnum other && Equals(other.Name, other.Id);
            }

            public override int GetHashCode()
            {
                return (Name?.ToUpperInvariant().GetHashCode() ?? 0) ^ (Id?.ToUpperInvariant().GetHashCode() ?? 0);
            }

            public override string ToString() => Name;
        }

        /// <summary>
        /// The video capture devices connected now: none here.
        /// </summary>
        public static List<WdmDeviceEnum> EnumerateDevices()
        {
            return new List<WdmDeviceEnum>();
        }
    }
}
