// Stand-in for the framework's WMI event watching under Mono, for the unit tests only: Mono's
// System.Management throws NotImplementedException on every query, so code that watches for devices
// plugged in or removed (064 DeviceChangeWatcher) can't start there. Only the names it uses are
// declared: a watcher starts and stops, and no event ever arrives (no device is plugged or removed).
using System.ComponentModel;

namespace System.Management
{
    public class EventQuery
    {
    }

    public class WqlEventQuery : EventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
        {
        }
    }

    public class ManagementBaseObject
    {
        public object this[string propertyName] => null;
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent => null;
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : Component
    {
        public ManagementEventWatcher(EventQuery query)
        {
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}
