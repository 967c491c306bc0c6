using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFTime : EventIn
	{
	    /// <summary>
	    /// Fixes Type to SFTime. The time is a double.
	    /// </summary>
	    protected EventInSFTime () : base (SFTime) { }
	
	    /// <summary>
	    /// Set the value of a SFTime node.
	    /// </summary>
	    /// <param name="value">The value to be set (1 time value).</param>
	    public abstract void SetValue (double value);
	}
}
