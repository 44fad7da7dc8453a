// Stand-in for the camera layer (WDM/DirectShow video capture devices). It opens no device and
// enumerates none: it behaves as "no camera connected". Only the members that the project calls.
using System;
using System.Collections.Generic;

namespace WDM
{
    public class WdmDevice : IDisposable
    {
        public enum PropPages
        {
            Source,
            Format,
            Adjustments,
            SetupPage
        }

        public enum Status
        {
            Stopped,
            Running,
            Error
        }

        public delegate void StatusEventHandler(WdmDevice device, Status status, string text);

        /// <summary>Raised by a running device; never here, since no device opens.</summary>
        public event StatusEventHandler EStatusEvent;

        private bool m_isOpen;

        /// <summary>
        /// Opens the named camera and shows its preview in the host window. No camera is connected, so
        /// this fails and the device stays invalid.
        /// </summary>
        public bool Open(string name, string id, WdmHwndHost host, string companyName, string dataKey)
        {
            m_isOpen = false;
            return m_isOpen;
        }

        public bool IsValid() => m_isOpen;

        public bool Start() => m_isOpen;

        public void Stop() { }

        public void Close() => m_isOpen = false;

        public void Dispose() => Close();

        public bool HaveProperties(PropPages page) => false;

        public void ShowProperties(PropPages page) { }

        /// <summary>Records the preview to the file; without a device nothing records.</summary>
        public bool StartCaptureVideo(string path) => false;

        public void StopCaptureVideo() { }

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
