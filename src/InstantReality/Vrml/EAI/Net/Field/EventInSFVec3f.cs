/*
 * Sends a 3D vector to a browser-side field identified by an integer handle, through the browser's
 * set-value request held under lock, with I/O failures rethrown as ConnectionException.
 */
using System;

namespace InstantReality.Vrml.EAI.Net.Field {

internal sealed class EventInSFVec3f : global::Vrml.EAI.Field.EventInSFVec3f {
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventInSFVec3f(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  ~EventInSFVec3f() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  /// <summary>
  /// Writes entries 0 to 2 as three 4-byte floats, a 12-byte payload, with no range check, unlike
  /// the color field, which checks each component.
  /// </summary>
  public override void SetValue(float[] value) {
    try {
      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
	Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_);

        //  Write length in bytes.
	writer.Write((ushort)12);

        //  Write value.
	writer.Write(value[0]);
	writer.Write(value[1]);
	writer.Write(value[2]);

        //  Send request and read acknowledgment.
	browser_.SendFieldValues();
      }
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override bool Equals(Object other) {
    if (!(other is EventInSFVec3f)) return false;
    return handle_ == ((EventInSFVec3f)other).handle_;
  }
  public bool Equals(EventInSFVec3f other) {
    return other != null && handle_ == other.handle_;
  }

  /// <summary>
  /// Returning the handle keeps hashing consistent with Equals.
  /// </summary>
  public override int GetHashCode() {
    return handle_;
  }
}

} // namespace
