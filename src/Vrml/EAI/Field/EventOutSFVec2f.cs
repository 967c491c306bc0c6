using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFVec2f : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFVec2f. The buffer overload expects room for 2 floats.
	    /// </summary>
	    protected EventOutSFVec2f () : base (SFVec2f) { }
	
	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <returns>The value of the SFVec2f node (2 floats.</returns>
	    public abstract float[] GetValue ();

	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <param name="value">The value of the SFVec2f node (2 floats).</param>
	    public abstract void GetValue (float[] value);
	}
}
