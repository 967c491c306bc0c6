/*
 * Sends multi-value rotation fields, each rotation being four floats written in order. SetValue
 * checks that every inner array has at least four entries before queuing, so a short one throws
 * ArgumentOutOfRangeException with nothing added to the shared request. Entries beyond four are
 * ignored. Set1Value writes one indexed rotation. Both queue under the request's lock, send, and
 * map I/O errors to ConnectionException.
 */
using System;
using System.IO;
using Hermes;
using InstantReality.AEI;

namespace InstantReality.Vrml.EAI.Net.Field {
// class EventInMFRotation
internal sealed class EventInMFRotation
    : global::Vrml.EAI.Field.EventInMFRotation {
    internal EventInMFRotation(Browser browser, int handle) {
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

    /// <summary>
    /// Unregisters the field handle when the object is collected; errors are dropped because none
    /// may leave a finalizer.
    /// </summary>
    ~EventInMFRotation() {
        try {
            browser_.UnregisterField(handle_);
        } catch {
            // Ignore
        }
    }

    public override void SetValue(float[][] value) {
	try {
	    for (int n = 0; n < value.Length; n++) {
		if (value[n].Length < 4) {
		    throw new ArgumentOutOfRangeException("value");
		}
	    }
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_);
		// Each rotation takes 16 bytes (four floats) after the 4-byte count, so two rotations give
		// 4+32=36.
		valueWriter.Write((ushort)(4+16*value.Length));
		valueWriter.Write(value.Length);
		for (int n = 0; n < value.Length; n++) {
		    valueWriter.Write(value[n][0]);
		    valueWriter.Write(value[n][1]);
		    valueWriter.Write(value[n][2]);
		    valueWriter.Write(value[n][3]);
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
		// The indexed payload is the four floats of one rotation, 16 bytes, without a count.
		valueWriter.Write((ushort)16);
		valueWriter.Write(value[0]);
		valueWriter.Write(value[1]);
		valueWriter.Write(value[2]);
		valueWriter.Write(value[3]);
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    public override Boolean Equals(Object other) {
	if (!(other is EventInMFRotation)) { return false; }
	return handle_ == ((EventInMFRotation)other).handle_;
    }

    public Boolean Equals(EventInMFRotation other) {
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
