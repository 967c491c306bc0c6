using System.Net;
using System.Net.Sockets;
using Vrml.EAI;
using Xunit;

namespace InstantReality.NET.Tests
{
	public class ConnectTests
	{
		[Fact]
		public void GetBrowserWithNoPlayerOnThePortThrowsConnectionException()
		{
			// A port that was free a moment ago: nothing listens there.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			Assert.Throws<ConnectionException>(() => BrowserFactory.GetBrowser(IPAddress.Loopback, port));
		}
	}
}
