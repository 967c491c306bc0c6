/*
 * Sends a 2D vector to a browser-side field identified by an integer handle, through the browser's
 * set-value request held under lock, with I/O failures rethrown as ConnectionException.
 */
namespace InstantReality.Vrml.EAI.Net.Field {

internal sealed class EventInSFVec2f : global::Vrml.EAI.Field.EventInSFVec2f {
  private object userData_ = null;
  private Browser browser_ = null;
  /// <summary>
  /// Equality and hashing use handle_ only, so two wrappers of one field compare equal.
  /// </summary>
  private int handle_ = 0;

  internal EventInSFVec2f(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  ~EventInSFVec2f() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  /// <summary>
  /// Writes entries 0 and 1 as two 4-byte floats, 8 bytes in all; any further entries are ignored,
  /// and no range check is made.
  /// </summary>
  public override void SetValue(float[] value) {
    try {
      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
	Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_);

        //  Write length in bytes.
        writer.Write((ushort)8);

        //  Write value.
	writer.Write(value[0]);
	writer.Write(value[1]);

        //  Send request and read acknowledgment.
	browser_.SendFieldValues();
      }
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override bool Equals(object other) {
    if (!(other is EventInSFVec2f)) return false;
    return handle_ == ((EventInSFVec2f)other).handle_;
  }
  public bool Equals(EventInSFVec2f other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode() {
    return handle_;
  }
}

} // namespace
