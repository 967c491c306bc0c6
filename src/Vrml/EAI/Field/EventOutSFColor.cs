using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFColor : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFColor. The buffer overload expects room for 3 floats.
	    /// </summary>
	    protected EventOutSFColor () : base (SFColor) { }
	
	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <returns>The value of the SFColor node (3 floats).</returns>
	    public abstract float[] GetValue ();

	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <param name="value">The value of the SFColor node (3 floats).</param>
	    public abstract void GetValue (float[] value);
	}
}
