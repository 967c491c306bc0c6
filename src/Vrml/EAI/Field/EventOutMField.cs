using Vrml.EAI;
using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	/// <summary>
	/// Base class of MFV EventOuts.
	/// </summary>
	public abstract class EventOutMField : EventOut
	{
	    /// <summary>
	    /// Shared base for multi-value outputs, so Size can be read without knowing the element
	    /// type.
	    /// </summary>
	    internal EventOutMField (int type) : base (type) {}

	    /// <summary>
	    /// Get the size of the field (number of elements).
	    /// </summary>
	    public abstract int Size {get;}
	}
}
