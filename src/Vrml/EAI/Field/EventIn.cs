using Vrml.EAI;

namespace Vrml.EAI.Field
{
	/// <summary>
	/// Base class VRML EventIns
	/// </summary>
	public abstract class EventIn : BaseField
	{
	    /// <summary>
	    /// Internal constructor limits concrete EventIns to this assembly.
	    /// </summary>
	    internal EventIn (int type) : base (type) { }

	    /// <summary>
	    /// Associate user data or a general event with the BaseField.
	    /// </summary>
	    public abstract object UserData {get; set;}
	}
}
