using System;

namespace Vrml.EAI.Event
{
	/// <summary>
	/// BrowserEventArgs is the Browser event object.
	/// </summary>
	/// <remarks>
	/// The different types of browser events are the following:
	/// <list type="bullet">
	/// <item>BrowserEvent.INITIALIZED.</item>
	/// <item>BrowserEvent.SHUTDOWN.</item>
	/// <item>BrowserEvent.URL_ERROR.</item>
	/// <item>BrowserEvent.CONNECTION_ERROR.</item>
	/// </list>
	/// </remarks>
	public class BrowserEventArgs : EventArgs
	{
	    /*
	     * Event identifiers.
	     */
	    public const int INITIALIZED		    = 1;
	    /// <summary>
	    /// Kept equal to the BrowserEvent constants and the AEI wire ACTION_* codes, so an action
	    /// number passes through unchanged.
	    /// </summary>
	    public const int SHUTDOWN      		    = 2;
	    public const int URL_ERROR         		    = 3;
	    public const int CONNECTION_ERROR               = 4;
	    /// <summary>
	    /// Exclusive bound used only in validation. Adding an identifier means raising it.
	    /// </summary>
	    public const int LAST_IDENTIFIER                = 5;
	
	    /**
	     * The action.
	     */
	    private int action_;
	
	    /**
	     * Constructs a new BrowserEventArgs object.
	     *
	     * @param action The event identifier.
	     */
	    public BrowserEventArgs (int action) {

		// Valid range is 1 to 4. For example, 5 (LAST_IDENTIFIER) or 0 throws
		// ArgumentOutOfRangeException.
		if (action < INITIALIZED || action >= LAST_IDENTIFIER)
		    throw new ArgumentOutOfRangeException ();
	
		action_  = action;
	    }
	
	    /// <summary> 
	    /// Get the identifier of the event (see class documentation).
	    /// </summary>
	    public int ID {
		get {return action_;}
	    }
	}
}
