/*
 * Tests NetworkStatus and ProxyStatus. Offline is never connected and prints only "Offline"
 * whatever the speed flag. Metered is connected and prints Slow or Fast. A proxy status counts as
 * enabled with a host and port 3128, but not with port -1 or an empty host.
 */
using Core.Network;
using Xunit;

namespace Core.Tests
{
    public class NetworkStatusTests
    {
        [Fact]
        public void NetworkStatus_TellsConnectionAndSpeedOfMeteredOnly()
        {
            Assert.False(new NetworkStatus(NetworkConnection.Offline, true).IsConnected);
            // The speed flag is true here, yet it does not appear in the Offline text.
            Assert.Equal("Offline", new NetworkStatus(NetworkConnection.Offline, true).ToString());
            Assert.True(new NetworkStatus(NetworkConnection.Metered, false).IsConnected);
            Assert.Equal("Metered Slow", new NetworkStatus(NetworkConnection.Metered, false).ToString());
            Assert.Equal("Metered Fast", new NetworkStatus(NetworkConnection.Metered, true).ToString());
        }

        [Fact]
        public void ProxyStatus_IsEnabledWithHostAndPort()
        {
            Assert.True(new ProxyStatus("proxy.local", 3128).IsEnabled);
            Assert.False(ProxyStatus.NoProxyStatus.IsEnabled);
            Assert.False(new ProxyStatus("proxy.local", -1).IsEnabled);
            Assert.False(new ProxyStatus(string.Empty, 3128).IsEnabled);
        }
    }
}
