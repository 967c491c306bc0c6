/*
 * Sends multi-value float fields: SetValue queues the whole array and Set1Value one indexed
 * element into the browser's shared set-value request, then triggers a send. Neither checks
 * values. I/O errors become ConnectionException, the finalizer unregisters the handle, and
 * equality follows the handle.
 */
using System;
using System.IO;
using Hermes;
using InstantReality.AEI;

namespace InstantReality.Vrml.EAI.Net.Field {
// class EventInMFFloat
internal sealed class EventInMFFloat : global::Vrml.EAI.Field.EventInMFFloat {
    internal EventInMFFloat(Browser browser, int handle) {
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

    ~EventInMFFloat() {
        try {
            browser_.UnregisterField(handle_);
        } catch {
            // Ignore
        }
    }

    public override void SetValue(float[] value) {
	try {
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    // Holding the request's lock keeps this entry's writes and the send together, so another
	    // thread's values cannot interleave inside them.
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_);
		// The length is 4 bytes for the count plus 4 per float; three floats give 16 and an empty
		// array gives 4.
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

    public override void Set1Value(int index, float value) {
	try {
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_, index);
		// An indexed entry carries just the one 4-byte float, with no count.
		valueWriter.Write((ushort)4);
		valueWriter.Write(value);
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    public override Boolean Equals(Object other) {
	if (!(other is EventInMFFloat)) { return false; }
	return handle_ == ((EventInMFFloat)other).handle_;
    }

    public Boolean Equals(EventInMFFloat other) {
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
