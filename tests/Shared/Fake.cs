/*
 * Builds a transparent proxy for interface T. Each call is answered from the table by its method
 * name with "get_" removed, so property getters return their entry and anything absent returns
 * null.
 */
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Tests.Shared
{
    /// <summary>An interface answered from a table of property values.</summary>
    internal class Fake<T> : RealProxy
    {
        /// <summary>
        /// The table is held by reference, so entries added after creation are seen by later calls.
        /// </summary>
        private readonly Dictionary<string, object> m_values;

        private Fake(Dictionary<string, object> values) : base(typeof(T)) { m_values = values; }

        public static T Create(Dictionary<string, object> values) => (T)new Fake<T>(values).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            m_values.TryGetValue(call.MethodName.Replace("get_", ""), out object value);
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
