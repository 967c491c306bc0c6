using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFColor : EventIn
	{
	    /// <summary>
	    /// Fixes Type to SFColor. The value passed holds 3 floats.
	    /// </summary>
	    protected EventInSFColor () : base (SFColor) { }
	
	    /// <summary>
	    /// Set the value of a SFColor node.
	    /// </summary>
	    /// <param name="value">The value to be set (3 floats).</param>
	    public abstract void SetValue (float[] value);
	}
}
