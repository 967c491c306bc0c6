/*
 * Sends a boolean to a browser-side field named by an integer handle. The value is appended to the
 * browser's set-value request under its lock and sent, with I/O failures rethrown as
 * ConnectionException; equality and hashing use the handle alone, and finalization unregisters it.
 */
namespace InstantReality.Vrml.EAI.Net.Field {

internal sealed class EventInSFBool : global::Vrml.EAI.Field.EventInSFBool {
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventInSFBool(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  /// <summary>
  /// Failures are ignored so that none escapes the finalizer.
  /// </summary>
  ~EventInSFBool() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  public override void SetValue(bool value) {
    try {
      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
	Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_);
	// The payload length is one byte, the single byte the bool takes.
	writer.Write((ushort)1);
	writer.Write(value);
	browser_.SendFieldValues();
      }
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override bool Equals(object other) {
    if (!(other is EventInSFBool)) return false;
    return handle_ == ((EventInSFBool)other).handle_;
  }
  public bool Equals(EventInSFBool other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode () {
    return handle_;
  }
}

} // namespace
