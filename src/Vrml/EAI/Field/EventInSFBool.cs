using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFBool : EventIn
	{
	    
	    /// <summary>
	    /// Fixes Type to SFBool for this single-value input.
	    /// </summary>
	    protected EventInSFBool () : base (SFBool) { }
	
	    /// <summary>
	    /// Set the value of a SFBool node.
	    /// </summary>
	    /// <param name="value">The bool value to be set.</param>
	    public abstract void SetValue (bool value);
	}
}
