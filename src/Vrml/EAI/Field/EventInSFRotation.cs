using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFRotation : EventIn
	{
	    /// <summary>
	    /// Fixes Type to SFRotation. The value holds 4 floats.
	    /// </summary>
	    protected EventInSFRotation () : base (SFRotation) { }
	
	    /// <summary>
	    /// Set the value of a SFRotation node.
	    /// </summary>
	    /// <param name="value">The value to be set (4 floats).</param>
	    public abstract void SetValue (float[] value);
	}
}
