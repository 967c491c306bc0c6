using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutMFVec3f : EventOutMField
	{
	    /// <summary>
	    /// Fixes Type to MFVec3f. The flat overload packs 3 floats per vector, so 4 vectors need 12
	    /// slots.
	    /// </summary>
	    protected EventOutMFVec3f () : base (MFVec3f) { }
	
	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <returns>The value of the MFVec3f node (n*3 floats).</returns>
	    public abstract float[][] GetValue ();

	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFVec3f node (n*3 floats).</param>
	    public abstract void GetValue (float[][] value);

	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFVec3f node (n*3 floats).</param>
	    public abstract void GetValue (float[] value);
	
	    /// <summary>
	    /// Get a vector value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <returns>A vector value (3 floats).</returns>
	    public abstract float[] Get1Value (int index);

	    /// <summary>
	    /// Get a vector value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <param name="value">The returned vector value (3 floats).</param>
	    public abstract void  Get1Value (int index, float[] value);
	}
}
