namespace InstantReality.Vrml.EAI.Local.Field
{
	/// <summary>
	/// Codes the native route and CreateVrmlFromURL calls return for a bad eventOut or eventIn.
	/// </summary>
	internal static class EAIField
	{
		public const int INVALID_EVENT_OUT_EXCEPTION = 2;
		public const int INVALID_EVENT_IN_EXCEPTION = 3;
	}
}
