using Hermes;
using System.IO;

namespace InstantReality.AEI {

    /// <summary>
    /// Browser lifecycle notification pushed by the viewer. It travels in the same queue as events
    /// raised locally on connection loss.
    /// </summary>
    internal class BrowserEvent : BaseEvent {

	/// <summary>
	/// Must equal the code registered in type_BrowserEvent_.
	/// </summary>
	public const short TYPE_ID = 245;

	// First event after initializing the scene.
	public const short ACTION_INITIALIZED = 1;

	// Last event before unloading a scene.
	public const short ACTION_SHUTDOWN = 2;
	
	// An error occured while requesting a URL.
	public const short ACTION_URL_ERROR = 3;

	// Lost the connection (either the browser process is dead, or the socket is closed).
	public const short ACTION_CONNECTION_ERROR = 4;

	/// <summary>
	/// Sent as a short. The values line up with the public BrowserEventArgs identifiers 1 to 4, so
	/// they are passed on as is.
	/// </summary>
	short action_ = 0;
	public short Action {
	    get { return action_; }
	    set { action_ = value; }
	}

	public static short ID {
	    get{return TYPE_ID;}
	}

	public override Hermes.EventType Type {
	    get{return BaseEvent.type_BrowserEvent_;}
	}

	public BrowserEvent () {}

	public BrowserEvent (int requestID, short action) : base (requestID) {
	    action_ = action;
	}

	/// <summary>
	/// The action goes after the base request ID. GetFields reads in the same order.
	/// </summary>
	protected override void AddFields (BinaryWriter binWriter) {
	    base.AddFields(binWriter);
	    AddFieldShort (binWriter, action_);
	}

	protected override void GetFields(BinaryReader binReader) {
	    base.GetFields(binReader);

	    action_ = GetFieldShort(binReader);
	}
    }
}
