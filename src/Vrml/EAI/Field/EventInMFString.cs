using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInMFString : EventIn
	{
	    /// <summary>
	    /// Fixes Type to MFString, a flat array with one string per element.
	    /// </summary>
	    protected EventInMFString () : base (MFString) { }
	
	    /// <summary>
	    /// Set the full value of a MFString node.
	    /// </summary>
	    /// <param name="value">The value to be set (n strings).</param>
	    public abstract void SetValue (string[] value);
	
	    /// <summary>
	    /// Add a string at the end of a MFString node.
	    /// </summary>
	    /// <param name="index">The index of the location were to add the new value.</param>
	    /// <param name="value">The value to set (1 string).</param>
	    public abstract void Set1Value (int index, string value);
	}
}
