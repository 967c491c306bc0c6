using System;

using Vrml.EAI;
using Vrml.EAI.Event;

namespace Vrml.EAI.Field
{
	/// <summary>
	/// Base class VRML EventOuts.
	/// </summary>
	public abstract class EventOut : BaseField
	{
	    /// <summary>
	    /// Internal constructor limits concrete EventOuts to this assembly.
	    /// </summary>
	    internal EventOut (int type) : base (type) { }

	    /// <summary>
	    /// Associate user data with the BaseField.
	    /// </summary>
	    public abstract object UserData {get; set;}

	    /// <summary>
	    /// Called when the value has changed.
	    /// </summary>
	    public abstract event VrmlEventHandler VrmlEvent;

	    /// <summary>
	    /// Add an event delegate.
	    /// Deprecated in favor of VrmlEvent event.
	    /// </summary>
	    [Obsolete("Method EventOut.AddVrmlEventDelegate() is obsolete; use EventOut.VrmlEvent event instead")]
	    public abstract void AddVrmlEventDelegate (VrmlEventDelegate vrmlEventDelegate);

	    /// <summary>
	    /// Remove an event delegate.
	    /// Deprecated in favor of VrmlEvent event.
	    /// </summary>
	    [Obsolete("Method EventOut.RemoveVrmlEventDelegate() is obsolete; use EventOut.VrmlEvent event instead")]
	    public abstract void RemoveVrmlEventDelegate (VrmlEventDelegate vrmlEventDelegate);

	}
}
