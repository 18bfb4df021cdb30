namespace Core.Network
{
    /// <summary>
    /// Connection type.
    /// </summary>
    public enum NetworkConnection
    {
        /// <summary>
        /// No network.
        /// </summary>
        Offline,
        /// <summary>
        /// Metered connection.
        /// </summary>
        Metered
    }
}
