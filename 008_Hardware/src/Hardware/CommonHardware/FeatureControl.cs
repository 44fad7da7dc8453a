using System.Collections.Generic;
using Common.Interfaces.Core.Common;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Features of a device that are explicitly allowed or denied. A feature that is neither is
    /// not denied, but not allowed either, so a feature that needs IsAllowed stays off until it is
    /// allowed.
    /// </summary>
    public class FeatureControl : IFeatureControl
    {
        private readonly HashSet<object> m_allowed = new HashSet<object>();
        private readonly HashSet<object> m_denied = new HashSet<object>();

        public bool IsAllowed(object feature) => m_allowed.Contains(feature);

        public bool IsDenied(object feature) => m_denied.Contains(feature);

        public void Allow(object feature)
        {
            m_denied.Remove(feature);
            m_allowed.Add(feature);
        }

        public void Deny(object feature)
        {
            m_allowed.Remove(feature);
            m_denied.Add(feature);
        }

        public string Text => string.Join(",", m_allowed);
    }
}
