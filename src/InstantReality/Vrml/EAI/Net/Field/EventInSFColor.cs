/*
 * Sends an RGB color to a browser-side field identified by an integer handle, after checking that
 * each of the three components lies in 0..1. Writing, sending and error translation follow the
 * same request-under-lock pattern as the other input fields, and the handle alone defines
 * equality.
 */
using System;

namespace InstantReality.Vrml.EAI.Net.Field {

internal sealed class EventInSFColor : global::Vrml.EAI.Field.EventInSFColor {
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventInSFColor(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  ~EventInSFColor() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  /// <summary>
  /// Checks run before the request is taken, so a component such as 1.2 or -0.1 throws
  /// ArgumentOutOfRangeException and nothing is sent. An array shorter than three throws
  /// IndexOutOfRangeException at the same stage. Neither is an IOException, so both reach the
  /// caller unchanged.
  /// </summary>
  public override void SetValue(float[] value) {
    try {
      //  Check the value.
      if (value[0] < 0 || value[0] > 1)
        throw new ArgumentOutOfRangeException("value");
      if (value[1] < 0 || value[1] > 1)
        throw new ArgumentOutOfRangeException("value");
      if (value[2] < 0 || value[2] > 1)
        throw new ArgumentOutOfRangeException("value");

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
    if (!(other is EventInSFColor)) return false;
    return handle_ == ((EventInSFColor)other).handle_;
  }
  public bool Equals(EventInSFColor other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode () {
    return handle_;
  }
}

} // namespace
