/*
 * Sends multi-value string fields as UTF-8. SetValue encodes every string before taking the lock,
 * so the total length is known when the size word is written. Each string is then sent as a 4-byte
 * byte count followed by its bytes. Set1Value sends one indexed string in the same per-string
 * form. Both queue into the browser's shared request, send, and turn I/O errors into
 * ConnectionException.
 */
using System;
using System.IO;
using System.Text;
using Hermes;
using InstantReality.AEI;

namespace InstantReality.Vrml.EAI.Net.Field {
// class EventInMFString
internal sealed class EventInMFString : global::Vrml.EAI.Field.EventInMFString {
    internal EventInMFString(Browser browser, int handle) {
	browser_ = browser;
	handle_ = handle;
    }

    public override Object UserData {
	get {
	    return userData_;
	}
	set {
	    userData_ = value;
	}
    }

    ~EventInMFString() {
        try {
            browser_.UnregisterField(handle_);
        } catch {
            // Ignore
        }
    }

    public override void SetValue(String[] value) {
	try {
	    // The length starts at 4 for the count word, and each string adds 4 for its own length
	    // plus its UTF-8 bytes, so ["ab", "c"] gives 4+(4+2)+(4+1)=15.
	    int length = 4;
	    byte[][] bytes = new byte[value.Length][];
	    for (int n = 0; n < value.Length; n++) {
		bytes[n] = Encoding.UTF8.GetBytes(value[n]);
		length += 4+bytes[n].Length;
	    }
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_);
		valueWriter.Write((ushort)length);
		valueWriter.Write(value.Length);
		for (int n = 0; n < value.Length; n++) {
		    // This length is the byte count, not the character count, since UTF-8 may use several
		    // bytes per character.
		    valueWriter.Write(bytes[n].Length);
		    valueWriter.Write(bytes[n]);
		}
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    public override void Set1Value(int index, String value) {
	try {
	    byte[] bytes = Encoding.UTF8.GetBytes(value);
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_, index);
		valueWriter.Write((ushort)(4+bytes.Length));
		valueWriter.Write(bytes.Length);
		valueWriter.Write(bytes);
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    public override Boolean Equals(Object other) {
	if (!(other is EventInMFString)) { return false; }
	return handle_ == ((EventInMFString)other).handle_;
    }

    public Boolean Equals(EventInMFString other) {
	return other != null && handle_ == other.handle_;
    }

    public override int GetHashCode() {
	return handle_;
    }

    private Object userData_ = null;
    private Browser browser_ = null;
    private int handle_ = 0;
}
}
