using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFVec2f : EventIn
	{
	    /// <summary>
	    /// Fixes Type to SFVec2f. The value holds 2 floats.
	    /// </summary>
	    protected EventInSFVec2f () : base (SFVec2f) { }
	
	    /// <summary>
	    /// Set the value of a SFVec2f node.
	    /// </summary>
	    /// <param name="value">The value to be set (2 floats).</param>
	    public abstract void SetValue (float[] value);
	}
}
