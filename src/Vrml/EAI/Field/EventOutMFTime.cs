namespace Vrml.EAI.Field
{
    public abstract class EventOutMFTime : EventOutMField
    {
	/// <summary>
	/// Fixes Type to MFTime. The caller-supplied buffer should hold at least Size doubles.
	/// </summary>
	protected EventOutMFTime () : base (MFTime) { }
	
	/// <summary>
	/// Get the full value of the node.
	/// </summary>
	/// <returns>The value of the MFTime node (n time values).</returns>
	public abstract double[] GetValue ();

	/// <summary>
	/// Get the full value of the node.
	/// </summary>
	/// <param name="value">The value of the MFTime node (n time values).</param>
	public abstract void GetValue (double[] value);
	
	/// <summary>
	/// Get a time value at a given position.
	/// </summary>
	/// <param name="index">The index of the location where to get the value from.</param>
	/// <returns>A time value (1 time value).</returns>
	public abstract double Get1Value (int index);
    }
}
