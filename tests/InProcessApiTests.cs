namespace InstantReality.NET.Tests
{
	/// <summary>
	/// The API tests in the in-process mode, on a browser of the stand-in stubs/dotNET_link.
	/// </summary>
	public class InProcessApiTests : ApiTests
	{
		public InProcessApiTests() : base(Host.NewBrowser())
		{
		}
	}
}
