namespace InstantReality.Vrml.EAI
{
	/// <summary>
	/// Provides a Browser which is a networked client of the player.
	/// </summary>
	public sealed class BrowserFactoryImpl : global::Vrml.EAI.BrowserFactoryImpl
	{
		public BrowserFactoryImpl() {
		}
		
		/// <summary>
		/// Returns a new client each time for the given address and port.
		/// </summary>
		public global::Vrml.EAI.Browser GetBrowser( System.Net.IPAddress address, int port ) {
			return new InstantReality.Vrml.EAI.Net.Browser( address, port );
		}
	}
}
