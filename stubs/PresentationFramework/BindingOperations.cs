// Stand-in for WPF's binding operations under Mono, for the unit tests only (see Application.cs):
// outside a WPF program nothing binds to a collection, so there is no access to synchronize.
using System.Collections;

namespace System.Windows.Data
{
    public static class BindingOperations
    {
        public static void EnableCollectionSynchronization(IEnumerable collection, object lockObject)
        {
        }
    }
}
