using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutMFFloat : EventOutMField
	{
	    /// <summary>
	    /// Fixes Type to MFFloat. The caller-supplied buffer should hold at least Size floats.
	    /// </summary>
	    protected EventOutMFFloat () : base (MFFloat) { }
	
	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <returns>The value of the MFFloat node (n floats).</returns>
	    public abstract float[] GetValue ();

	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFFloat node (n floats).</param>
	    public abstract void GetValue (float[] value);

	    /// <summary>
	    /// Get a float value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <returns>A float value (1 float).</returns>
	    public abstract float Get1Value (int index);
	}
}
