/*
 * Obsolete event record holding a source field, a timestamp and an untyped data object, all set
 * once by the constructor and exposed read-only; callers must cast Data themselves.
 */
using System;

using Vrml.EAI;
using Vrml.EAI.Event;
using Vrml.EAI.Field;

namespace Vrml.EAI.Event
{
	/// <summary>
	/// Deprecated in favor of class VrmlEventArgs.
	/// </summary>
	[Obsolete("Class VrmlEvent is obsolete; use class VrmlEventArgs instead")]
	public class VrmlEvent
	{
	    private BaseField source_;
	    private double time_;
	    private object data_;
	
	    public VrmlEvent (BaseField src, double ts, object data) 
	    {
		source_ = src;
		time_   = ts;
		data_   = data;
	    }
	
	    public BaseField Source 
	    {
		get {return source_;}
	    }
	
	    public double Time 
	    {
		get {return time_;}
	    }
	
	    public object Data
	    {
		get {return data_;}
	    }
	}
}
