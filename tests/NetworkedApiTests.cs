using System.Net;
using Vrml.EAI;
using Xunit;

namespace InstantReality.NET.Tests
{
	/// <summary>
	/// The API tests in networked mode, against the stand-in player.
	/// </summary>
	public class NetworkedApiTests : ApiTests, IClassFixture<PlayerFixture>
	{
		public NetworkedApiTests(PlayerFixture fixture)
			: base(BrowserFactory.GetBrowser(IPAddress.Loopback, fixture.Port))
		{
		}
	}
}
