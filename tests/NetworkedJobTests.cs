using System.Net;
using Vrml.EAI;
using Xunit;

namespace InstantReality.NET.Tests
{
	/// <summary>
	/// The jobs in networked mode, against the stand-in player.
	/// </summary>
	public class NetworkedJobTests : JobTests, IClassFixture<PlayerFixture>
	{
		public NetworkedJobTests(PlayerFixture fixture)
			: base(BrowserFactory.GetBrowser(IPAddress.Loopback, fixture.Port))
		{
		}
	}
}
