using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutMFVec2f : EventOutMField
	{
	    /// <summary>
	    /// Fixes Type to MFVec2f. The flat overload packs 2 floats per vector, so 5 vectors need 10
	    /// slots.
	    /// </summary>
	    protected EventOutMFVec2f () : base (MFVec2f) { }
	
	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <returns>The value of the MFVec2f node (n*2 floats).</returns>
	    public abstract float[][] GetValue ();

	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFVec2f node (n*2 floats).</param>
	    public abstract void GetValue (float[][] value);

	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFVec2f node (n*2 floats).</param>
	    public abstract void GetValue (float[] value);

	    /// <summary>
	    /// Get a vector value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <returns>A vector value (2 floats).</returns>
	    public abstract float[] Get1Value (int index);

	    /// <summary>
	    /// Get a vector value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <param name="value">The returned vector value (2 floats).</param>
	    public abstract void  Get1Value (int index, float[] value);
	}
}
