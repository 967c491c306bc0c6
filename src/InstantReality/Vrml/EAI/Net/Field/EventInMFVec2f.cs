/*
 * Sends multi-value 2D vector fields, each vector as two floats. SetValue first checks that every
 * inner array has at least two entries, so a short one throws ArgumentOutOfRangeException before
 * the shared request is touched; further entries are ignored. Set1Value writes one indexed vector.
 * Writes happen under the request's lock and are followed by a send, and I/O errors become
 * ConnectionException.
 */
using System;
using System.IO;
using Hermes;
using InstantReality.AEI;

namespace InstantReality.Vrml.EAI.Net.Field {
// class EventInMFVec2f
internal sealed class EventInMFVec2f : global::Vrml.EAI.Field.EventInMFVec2f {
    internal EventInMFVec2f(Browser browser, int handle) {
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

    ~EventInMFVec2f() {
        try {
            browser_.UnregisterField(handle_);
        } catch {
            // Ignore
        }
    }

    public override void SetValue(float[][] value) {
	try {
	    for (int n = 0; n < value.Length; n++) {
		if (value[n].Length < 2) {
		    throw new ArgumentOutOfRangeException("value");
		}
	    }
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_);
		// Two floats per vector make 8 bytes each on top of the 4-byte count, so three vectors
		// give 4+24=28.
		valueWriter.Write((ushort)(4+8*value.Length));
		valueWriter.Write(value.Length);
		for (int n = 0; n < value.Length; n++) {
		    valueWriter.Write(value[n][0]);
		    valueWriter.Write(value[n][1]);
		}
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    public override void Set1Value(int index, float[] value) {
	try {
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_, index);
		// The indexed payload is one vector's two floats, 8 bytes, with no count word.
		valueWriter.Write((ushort)8);
		valueWriter.Write(value[0]);
		valueWriter.Write(value[1]);
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    /// <summary>
    /// Two wrappers are equal when they share a field handle, whatever their user data.
    /// </summary>
    public override Boolean Equals(Object other) {
	if (!(other is EventInMFVec2f)) { return false; }
	return handle_ == ((EventInMFVec2f)other).handle_;
    }

    public Boolean Equals(EventInMFVec2f other) {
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
