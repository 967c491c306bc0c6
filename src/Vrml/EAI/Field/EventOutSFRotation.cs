using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFRotation : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFRotation. The buffer overload expects room for 4 floats.
	    /// </summary>
	    protected EventOutSFRotation () : base (SFRotation) { }
	
	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <returns>The value of the SFRotation node (4 floats).</returns>
	    public abstract float[] GetValue ();

	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <param name="value">The value of the SFRotation node (4 floats).</param>
	    public abstract void GetValue (float[] value);
	}
}
