using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFInt32 : EventIn
	{
	    /// <summary>
	    /// Fixes Type to SFInt32 for this single-value input.
	    /// </summary>
	    protected EventInSFInt32 () : base (SFInt32) { }
	
	    /// <summary>
	    /// Set the value of a SFInt32 node.
	    /// </summary>
	    /// <param name="value">The value to be set (1 int32).</param>
	    public abstract void SetValue (int value);
	}
}
