using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutMFColor : EventOutMField
	{
	    /// <summary>
	    /// Fixes Type to MFColor. The flat GetValue(float[]) overload packs 3 floats per color, so
	    /// 2 colors need 6 slots.
	    /// </summary>
	    protected EventOutMFColor () : base (MFColor) { }
	
	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <returns>The value of the MFColor node (n*3 floats).</returns>
	    public abstract float[][] GetValue ();
	
	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFColor node (n*3 floats).</param>
	    public abstract void GetValue (float[][] value);

	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFColor node (n*3 floats).</param>
	    public abstract void GetValue (float[] value);

	    /// <summary>
	    /// Get a color value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <returns>A color value (3 floats).</returns>
	    public abstract float[] Get1Value (int index);

	    /// <summary>
	    /// Get a color value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <param name="value">The returned color value (3 floats).</param>
	    public abstract void Get1Value (int index, float[] value);
	}
}
