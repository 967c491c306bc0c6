using System;

using Vrml.EAI.Event;

namespace Vrml.EAI.Event
{
	/// <summary>
	/// Deprecated in favor of class BrowserEventArgs.
	/// </summary>
	[Obsolete("Class BrowserEvent is obsolete; use class BrowserEventArgs instead")]
	public class BrowserEvent
	{
	    /*
	     * Event identifiers.
	     */
	    public const int INITIALIZED		    = 1;
	    /// <summary>
	    /// These values must equal BrowserEventArgs and the AEI wire ACTION_* codes one to one,
	    /// since actions pass between them by number.
	    /// </summary>
	    public const int SHUTDOWN      		    = 2;
	    public const int URL_ERROR         		    = 3;
	    public const int CONNECTION_ERROR               = 4;
	    /// <summary>
	    /// Exclusive upper bound for validation and not a real event. A new identifier goes before
	    /// it and raises it by one.
	    /// </summary>
	    public const int LAST_IDENTIFIER                = 5;
	
	    /**
	     * The browser.
	     */
	    private Browser browser_;

	    /**
	     * The action.
	     */
	    private int action_;
	
	    /**
	     * Constructs a new browser event.
	     *
	     * @param b      The event source.
	     * @param action The event identifier.
	     */
	    public BrowserEvent (Browser b, int action) {

		// Accepts only 1 to 4. Zero, negatives and LAST_IDENTIFIER itself throw before any field
		// is set.
		if (action < INITIALIZED || action >= LAST_IDENTIFIER)
		    throw new ArgumentOutOfRangeException ();
	
		browser_ = b;
		action_  = action;
	    }
	
	    /*
	     * Returns the event identifier.
	     */
	    public int ID {
		get {return action_;}
	    }

	    /*
	     * Returns the event source.
	     */
	    public Browser Source {
		get {return browser_;}
	    }
	}
}
