/*
 * Pushes a whole array of 3D vectors, or one element of it, to a browser-side field identified by
 * an integer handle. Each setter fetches the browser's set-value request, appends this handle and
 * a length-prefixed payload while holding the request's lock, and then has the browser send it.
 * I/O failures come back as ConnectionException, instances compare and hash by handle, and the
 * finalizer unregisters the handle.
 */
using System;

namespace InstantReality.Vrml.EAI.Net.Field
{

internal sealed class EventInMFVec3f : global::Vrml.EAI.Field.EventInMFVec3f {
  private object userData_ = null;
  private Browser browser_ = null;
  /// <summary>
  /// Browser-side identifier of the field; it keys every request and is the only basis for equality
  /// and hashing.
  /// </summary>
  private int handle_ = 0;

  internal EventInMFVec3f(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  /// <summary>
  /// Exceptions are swallowed because one escaping a finalizer would terminate the process.
  /// </summary>
  ~EventInMFVec3f() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  /// <summary>
  /// Validation runs before the request is touched, so a rejected array sends nothing; an element
  /// with more than three entries passes, and only its first three are written.
  /// </summary>
  public override void SetValue(float[][] value) {
    try {
      //  Check the value.
      for (int i = 0; i < value.Length; i++) {
        if (value[i].Length < 3) {
          throw new ArgumentOutOfRangeException("value");
        }
      }

      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
	// The length written next covers a 4-byte count plus 12 bytes (three floats) per vector: two
	// vectors give 4 + 24 = 28.
	Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_);

        //  Write length in bytes.
	writer.Write((ushort)(4 + 12*value.Length));

        //  Write item count.
	writer.Write(value.Length);

        //  Write items.
        for (int i = 0; i < value.Length; i++) {
	  writer.Write(value[i][0]);
	  writer.Write(value[i][1]);
	  writer.Write(value[i][2]);
	}

        //  Send request and read acknowledgment.
	browser_.SendFieldValues();
      }
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override void Set1Value(int index, float[] value) {
    try {
      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
	// The index is handed to AddValue alongside the handle, and the payload is one 12-byte vector,
	// not a count-prefixed array.
	Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_, index);

        //  Write length in bytes.
	writer.Write((ushort)12);

        //  Write item.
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
    if (!(other is EventInMFVec3f)) return false;
    return handle_ == ((EventInMFVec3f)other).handle_;
  }
  public bool Equals(EventInMFVec3f other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode() {
    return handle_;
  }
}

} // namespace
