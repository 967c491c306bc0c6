/*
 * Sends a double-precision time value to a browser-side field identified by an integer handle,
 * through the browser's set-value request held under lock, with I/O failures rethrown as
 * ConnectionException.
 */
namespace InstantReality.Vrml.EAI.Net.Field {

internal sealed class EventInSFTime : global::Vrml.EAI.Field.EventInSFTime {
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventInSFTime(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  ~EventInSFTime() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  /// <summary>
  /// The time is written as one 8-byte double, matching the length written ahead of it.
  /// </summary>
  public override void SetValue(double value) {
    try {
      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
	// The lock spans the write and the send, so a second thread using the same request cannot slip
	// its field between them.
	Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_);

        //  Write length in bytes.
        writer.Write((ushort)8);

	//  Write value.
	writer.Write(value);

	//  Send request and read acknowledgment.
	browser_.SendFieldValues();
      }
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override bool Equals(object other) {
    if (!(other is EventInSFTime)) return false;
    return handle_ == ((EventInSFTime)other).handle_;
  }
  public bool Equals(EventInSFTime other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode () {
    return handle_;
  }
}

} // namespace
