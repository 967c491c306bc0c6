/*
 * Sends a 32-bit integer to a browser-side field identified by an integer handle, through the
 * browser's set-value request held under lock, turning I/O failures into ConnectionException.
 */
namespace InstantReality.Vrml.EAI.Net.Field {

internal sealed class EventInSFInt32 : global::Vrml.EAI.Field.EventInSFInt32 {
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventInSFInt32(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  ~EventInSFInt32() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  /// <summary>
  /// The payload is the 4-byte int, and any value is accepted; only IOException is translated, so
  /// other failures propagate as they are.
  /// </summary>
  public override void SetValue(int value) {
    try {
      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
        // Holding the request's lock from AddValue through SendFieldValues keeps other writers
        // that lock the same request from interleaving their bytes with these.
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
    if (!(other is EventInSFInt32)) return false;
    return handle_ == ((EventInSFInt32)other).handle_;
  }
  public bool Equals(EventInSFInt32 other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode () {
    return handle_;
  }
}

} // namespace
