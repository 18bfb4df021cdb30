using System;

namespace Core.Network
{
    /// <summary>
    /// Watches the proxy status.
    /// </summary>
    public interface IProxyStatusMonitor
    {
        /// <summary>
        /// Current proxy status.
        /// </summary>
        ProxyStatus Status { get; }

        /// <summary>
        /// Raised with the new status when it changes.
        /// </summary>
        event Action<ProxyStatus> Changed;
    }
}
