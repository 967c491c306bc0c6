/*
 * Read-only event arguments with a timestamp and an untyped value; unlike VrmlEvent, they carry no
 * source field.
 */
using System;

using Vrml.EAI;
using Vrml.EAI.Event;
using Vrml.EAI.Field;

namespace Vrml.EAI.Event
{
	/// <summary>
	/// VrmlEventArgs is the VRML event object.
	/// </summary>
	public class VrmlEventArgs : EventArgs
	{
	    private double time_;
	    private object data_;
	
	    public VrmlEventArgs (double ts, object data) 
	    {
		time_   = ts;
		data_   = data;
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
