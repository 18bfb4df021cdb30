using System;

namespace Core.Network
{
    /// <summary>
    /// Stub monitor status.
    /// </summary>
    public class ProxyStatusMonitorStub : IProxyStatusMonitor
    {
        /// <inheritdoc cref="IProxyStatusMonitor.Status"/>
        public ProxyStatus Status => _status;

        /// <summary>
        /// A separate instance with the same values as NoProxyStatus, so a reference comparison
        /// with it is false. Changed is never raised.
        /// </summary>
        readonly ProxyStatus _status = new ProxyStatus(string.Empty, -1);

        /// <inheritdoc cref="IProxyStatusMonitor.Changed"/>
        public event Action<ProxyStatus> Changed = (a) => { };
    }
}
