using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFString : EventIn
	{
	    /// <summary>
	    /// Fixes Type to SFString for this single-value input.
	    /// </summary>
	    protected EventInSFString () : base (SFString) { }
	
	    /// <summary>
	    /// Set the value of a SFString node.
	    /// </summary>
	    /// <param name="value">The value to be set (1 string).</param>
	    public abstract void SetValue (string value);
	}
}
