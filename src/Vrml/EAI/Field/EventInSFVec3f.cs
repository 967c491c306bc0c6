using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFVec3f : EventIn
	{
	    /// <summary>
	    /// Fixes Type to SFVec3f. The value holds 3 floats.
	    /// </summary>
	    protected EventInSFVec3f () : base (SFVec3f) { }
	
	    /// <summary>
	    /// Set the value of a SFVec3f node.
	    /// </summary>
	    /// <param name="value">The value to be set (3 floats).</param>
	    public abstract void SetValue (float[] value);
	}
}
