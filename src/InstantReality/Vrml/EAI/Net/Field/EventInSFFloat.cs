/*
 * Sends a single float to a browser-side field identified by an integer handle, through the
 * browser's set-value request held under lock, and turns I/O failures into ConnectionException.
 */
namespace InstantReality.Vrml.EAI.Net.Field {

internal sealed class EventInSFFloat : global::Vrml.EAI.Field.EventInSFFloat {
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventInSFFloat(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  /// <summary>
  /// Unregisters the handle; any error is discarded.
  /// </summary>
  ~EventInSFFloat() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  public override void SetValue(float value) {
    try {
      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
        // The writer returned by AddValue receives this field's payload; the length written first
        // must match the bytes that follow, here one 4-byte float.
        Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_);

        //  Write length in bytes.
        writer.Write((ushort)4);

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
    if (!(other is EventInSFFloat)) return false;
    return handle_ == ((EventInSFFloat)other).handle_;
  }
  public bool Equals(EventInSFFloat other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode () {
    return handle_;
  }
}

} // namespace
