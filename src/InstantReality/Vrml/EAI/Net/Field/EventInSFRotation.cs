/*
 * Sends a rotation, four floats, to a browser-side field identified by an integer handle. It uses
 * the browser's set-value request under lock, turns I/O failures into ConnectionException, and
 * lets the handle alone define equality.
 */
using System;

namespace InstantReality.Vrml.EAI.Net.Field {

internal sealed class EventInSFRotation : global::Vrml.EAI.Field.EventInSFRotation {
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventInSFRotation(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  /// <summary>
  /// Exceptions from unregistering are discarded so that none leaves the finalizer.
  /// </summary>
  ~EventInSFRotation() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  /// <summary>
  /// No range or normalization check is made; entries 0 to 3 are written in order as a 16-byte
  /// payload, and entries past the fourth are ignored.
  /// </summary>
  public override void SetValue(float[] value) {
    try {
      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
	Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_);

        //  Write length in bytes.
	writer.Write((ushort)16);

        //  Write value.
	writer.Write(value[0]);
	writer.Write(value[1]);
	writer.Write(value[2]);
	writer.Write(value[3]);

        //  Send request and read acknowledgment.
	browser_.SendFieldValues();
      }
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override bool Equals(Object other) {
    if (!(other is EventInSFRotation)) return false;
    return handle_ == ((EventInSFRotation)other).handle_;
  }
  public bool Equals(EventInSFRotation other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode () {
    return handle_;
  }
}

} // namespace
