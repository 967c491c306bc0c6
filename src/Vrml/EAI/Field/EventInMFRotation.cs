using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInMFRotation : EventIn
	{
	    /// <summary>
	    /// Fixes Type to MFRotation. Each inner array holds 4 floats, so n rotations take n inner
	    /// arrays.
	    /// </summary>
	    protected EventInMFRotation () : base (MFRotation) { }
	
	    /// <summary>
	    /// Set the full value of a MFRotation node.
	    /// </summary>
	    /// <param name="value">The value to be set (n*4 floats).</param>
	    public abstract void SetValue (float[][] value);
	
	    /// <summary>
	    /// Add a rotation at the end of a MFRotation node.
	    /// </summary>
	    /// <param name="index">The index of the location were to add the new value.</param>
	    /// <param name="value">The value to set (4 floats).</param>
	    public abstract void Set1Value (int index, float[] value);
	}
}
