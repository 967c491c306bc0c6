using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutMFRotation : EventOutMField
	{
	    /// <summary>
	    /// Fixes Type to MFRotation. The flat overload packs 4 floats per rotation, so 3 rotations
	    /// need 12 slots.
	    /// </summary>
	    protected EventOutMFRotation () : base (MFRotation) { }
	
	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <returns>The value of the MFRotation node (n*4 floats).</returns>
	    public abstract float[][] GetValue ();

	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFRotation node (n*4 floats).</param>
	    public abstract void GetValue (float[][] value);

	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFRotation node (n*4 floats).</param>
	    public abstract void GetValue (float[] value);
	
	    /// <summary>
	    /// Get a rotation value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <returns>A rotation value (4 floats).</returns>
	    public abstract float[] Get1Value (int index);
	
	    /// <summary>
	    /// Get a rotation value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <param name="value">The returned rotation value (4 floats).</param>
	    public abstract void  Get1Value (int index, float[] value);
	}
}
