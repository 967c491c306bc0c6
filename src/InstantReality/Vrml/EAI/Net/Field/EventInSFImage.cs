/*
 * Sends an image to a browser-side field identified by an integer handle. It validates the
 * dimensions, the component count and the pixel array size, then writes an 8-byte header followed
 * by each pixel unpacked into one byte per component. Packing and sending use the shared set-value
 * request under its lock, as in the other input fields.
 */
using System;

namespace InstantReality.Vrml.EAI.Net.Field {

internal sealed class EventInSFImage : global::Vrml.EAI.Field.EventInSFImage {
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventInSFImage(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  ~EventInSFImage() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  public override void SetValue(int width, int height, int components, int[] pixels) {
    try {
      // Computed before the checks. Negative sizes are rejected just below, a zero width or height
      // gives no pixels and an 8-byte payload, and pixels beyond width*height are ignored.
      int size = width*height;

      //  Check the value.
      if (width < 0)
        throw new ArgumentOutOfRangeException("width");
      if (height < 0)
        throw new ArgumentOutOfRangeException("height");
      if (components < 1 || components > 4)
        throw new ArgumentOutOfRangeException("components");
      if (pixels.Length < size)
        throw new ArgumentOutOfRangeException("pixels");

      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
        Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_);

        //  Write length in bytes.
        writer.Write((ushort)(8 + size*components));

        //  Write value.
        writer.Write((ushort)width);
        writer.Write((ushort)height);
        writer.Write((ushort)1);
        writer.Write((byte)components);
        writer.Write((byte)0);
        // Components sit in the low bytes of each int, highest first: with 3 components the shift
        // is 16, so pixel 0x00FF8040 is written as FF, 80, 40.
        int shift = (components - 1) << 3;
        for (int i = 0; i < size; i++) {
          int pixel = pixels[i];
          int s = shift;
          for (int j = 0; j < components; j++) {
            writer.Write((byte)((pixel >> s) & 0xff));
            s -= 8;
          }
        }

	//  Send request and read acknowledgment.
	browser_.SendFieldValues();
      }
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override bool Equals(object other) {
    if (!(other is EventInSFImage)) return false;
    return handle_ == ((EventInSFImage)other).handle_;
  }
  public bool Equals(EventInSFImage other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode() {
    return handle_;
  }
}

} // namespace
