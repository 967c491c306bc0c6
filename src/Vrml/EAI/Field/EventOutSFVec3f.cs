using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFVec3f : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFVec3f. The buffer overload expects room for 3 floats.
	    /// </summary>
	    protected EventOutSFVec3f () : base (SFVec3f) { }
	
	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <returns>The value of the SFVec3f node (3 floats).</returns>
	    public abstract float[] GetValue ();

	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <param name="value">The value of the SFVec3f node (3 floats).</param>
	    public abstract void GetValue (float[] value);
	}
}
