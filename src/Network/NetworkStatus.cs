namespace Core.Network
{
    /// <summary>
    /// Network status.
    /// </summary>
    public struct NetworkStatus
    {
        /// <summary>
        /// Current connection type.
        /// </summary>
        public readonly NetworkConnection Connection;
        /// <summary>
        /// Is status metered and fast.
        /// <para>For non Metered Connection type returns false.</para>
        /// </summary>
        public readonly bool IsFast;

        /// <summary>
        /// Network status.
        /// </summary>
        public NetworkStatus(NetworkConnection connection, bool isFast)
        {
            Connection = connection;
            IsFast = isFast;
        }

        /// <summary>
        /// Is network available.
        /// </summary>
        public bool IsConnected => Connection != NetworkConnection.Offline;

        public override string ToString()
        {
            // Speed is shown only for Metered connections, e.g. "Metered Fast". Any other
            // connection prints just its enum name.
            return Connection != NetworkConnection.Metered ? Connection.ToString() : $"{Connection} {(IsFast ? "Fast" : "Slow")}";
        }
    }
}
