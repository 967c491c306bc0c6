using System.Text;

namespace InstantReality.Vrml.EAI.Net.Field {
/// <summary>
/// Sends text to a scene field encoded as UTF-8 with a 4-byte byte count in front.
/// </summary>
internal sealed class EventInSFString : global::Vrml.EAI.Field.EventInSFString {
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventInSFString(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  ~EventInSFString() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  public override void SetValue(string value) {
    try {
      //  Encode string in UTF-8.
      byte[] bytes = Encoding.UTF8.GetBytes(value);

      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
	// The length is taken from the encoded bytes, not the character count, because non-ASCII
	// characters use several bytes each.
	Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_);

        //  Write length in bytes.
        writer.Write((ushort)(4 + bytes.Length));

        //  Write string in UTF-8.
        writer.Write(bytes.Length);
        // Example: "héllo" is 6 bytes, so the length is 10. The field is an unsigned short, so it
        // overflows above 65531 bytes.
        writer.Write(bytes);

        //  Send request and read acknowledgment.
	browser_.SendFieldValues();
      }
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override bool Equals(object other) {
    if (!(other is EventInSFString)) return false;
    return handle_ == ((EventInSFString)other).handle_;
  }
  public bool Equals(EventInSFString other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode() {
    return handle_;
  }
}

} // namespace
