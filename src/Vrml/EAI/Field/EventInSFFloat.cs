using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFFloat : EventIn
	{
	    /// <summary>
	    /// Fixes Type to SFFloat for this single-value input.
	    /// </summary>
	    protected EventInSFFloat () : base (SFFloat) { }
	
	    /// <summary>
	    /// Set the value of a SFFloat node.
	    /// </summary>
	    /// <param name="value">The value to be set (1 float).</param>
	    public abstract void SetValue (float value);
	}
}
