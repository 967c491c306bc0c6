namespace InstantReality.NET.Tests
{
	/// <summary>
	/// The jobs in the in-process mode, on a browser of the stand-in stubs/dotNET_link.
	/// </summary>
	public class InProcessJobTests : JobTests
	{
		public InProcessJobTests() : base(Host.NewBrowser())
		{
		}
	}
}
