using System;

using Vrml.EAI;
using Vrml.EAI.Event;
using Vrml.EAI.Field;

namespace Vrml.EAI
{
	/// <summary>
	/// VRML Node class
	/// </summary>
	public abstract class Node : IDisposable
	{
	    /// <summary>
	    /// The VRML type of the node.
	    /// </summary>
	    public abstract string Type {get;}
	    
	    /// <summary>
	    /// Get the EventIn of the node by giving its name.
	    /// </summary>
	    /// <param name="name">The name of the EventIn.</param>
	    /// <returns>The event(In) corresponding to the specified name.</returns>
	    public abstract EventIn GetEventIn (string name);
	
	    /// <summary>
	    /// Get the EventOut of the node by giving its name.
	    /// </summary>
	    /// <param name="name">The name of the EventOut.</param>
	    /// <returns>The event(Out) corresponding to the specified name.</returns>
	    public abstract EventOut GetEventOut (string name);

	    /// <summary>
	    /// Free up the resources.
	    /// </summary>
	    public abstract void Dispose ();
	}
}
