using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFTime : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFTime, a double time value.
	    /// </summary>
	    protected EventOutSFTime () : base (SFTime) { }
	
	    	
	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <returns>The value of the SFTime node (1 time value).</returns>
	    public abstract double GetValue ();
	}
}
