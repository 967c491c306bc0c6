/*
 * Sends multi-value integer fields to the browser. The whole-array SetValue and the indexed
 * Set1Value write into the shared set-value request under its lock and then call SendFieldValues.
 * Values pass through unchecked. I/O errors become ConnectionException, and the finalizer
 * unregisters the handle and swallows failures.
 */
using System;
using System.IO;
using Hermes;
using InstantReality.AEI;

namespace InstantReality.Vrml.EAI.Net.Field {
// class EventInMFInt32
internal sealed class EventInMFInt32 : global::Vrml.EAI.Field.EventInMFInt32 {
    internal EventInMFInt32(Browser browser, int handle) {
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

    ~EventInMFInt32() {
        try {
            browser_.UnregisterField(handle_);
        } catch {
            // Ignore
        }
    }

    public override void SetValue(int[] value) {
	try {
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_);
		// The length is the count word plus 4 bytes per int, so [7, 8, 9] yields a length of 16
		// followed by the count 3 and the three values.
		valueWriter.Write((ushort)(4+4*value.Length));
		valueWriter.Write(value.Length);
		for (int n = 0; n < value.Length; n++) {
		    valueWriter.Write(value[n]);
		}
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    /// <summary>
    /// Writes the indexed form of the entry, whose payload is only the single 4-byte value.
    /// </summary>
    public override void Set1Value(int index, int value) {
	try {
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_, index);
		valueWriter.Write((ushort)4);
		valueWriter.Write(value);
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    public override Boolean Equals(Object other) {
	if (!(other is EventInMFInt32)) { return false; }
	return handle_ == ((EventInMFInt32)other).handle_;
    }

    public Boolean Equals(EventInMFInt32 other) {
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
