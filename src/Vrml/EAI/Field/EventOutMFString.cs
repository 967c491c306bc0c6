using Vrml.EAI.Field;
using Vrml.EAI;

namespace Vrml.EAI.Field
{
	public abstract class EventOutMFString : EventOutMField
	{
	    /// <summary>
	    /// Fixes Type to MFString. The caller-supplied array should hold at least Size strings.
	    /// </summary>
	    protected EventOutMFString () : base (MFString) { }
	
	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <returns>The value of the MFString node (n strings).</returns>
	    public abstract string[] GetValue ();
	
	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFString node (n strings).</param>
	    public abstract void GetValue (string[] value);
	
	    /// <summary>
	    /// Get a string value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <returns>A string value (1 string).</returns>
	    public abstract string Get1Value (int index);
	}
}
