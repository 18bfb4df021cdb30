namespace Core.Network
{
    /// <summary>
    /// Proxy status.
    /// <para>Use <see cref="NoProxyStatus"/> if proxy disabled.</para>
    /// </summary>
    public class ProxyStatus
    {
        /// <summary>
        /// No proxy status.
        /// </summary>
        public static readonly ProxyStatus NoProxyStatus = new ProxyStatus(string.Empty, -1);
        /// <summary>
        /// Proxy host. Can be name or ip.
        /// </summary>
        public readonly string Host;
        /// <summary>
        /// Proxy port.
        /// </summary>
        public readonly int Port;

        /// <summary>
        /// Proxy status.
        /// </summary>
        public ProxyStatus(string host, int port)
        {
            Host = host;
            // IsEnabled needs both a non-empty Host and a Port other than -1. Test IsEnabled
            // rather than comparing against NoProxyStatus by reference.
            Port = port;
        }

        /// <summary>
        /// Is proxy enabled.
        /// </summary>
        public bool IsEnabled => !string.IsNullOrEmpty(Host) && Port != -1;
    }
}
