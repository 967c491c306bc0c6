/*
 * Sends multi-value time fields as 8-byte doubles. SetValue writes the whole array and Set1Value
 * one indexed value into the browser's shared set-value request under its lock, then sends. Values
 * are not checked. I/O errors become ConnectionException, and the finalizer unregisters the field
 * handle.
 */
using System;
using System.IO;
using Hermes;
using InstantReality.AEI;

namespace InstantReality.Vrml.EAI.Net.Field {
// class EventInMFTime
internal sealed class EventInMFTime : global::Vrml.EAI.Field.EventInMFTime {
    internal EventInMFTime(Browser browser, int handle) {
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
    /// Failures here are swallowed, since an exception escaping a finalizer would end the process.
    /// </summary>
    ~EventInMFTime() {
        try {
            browser_.UnregisterField(handle_);
        } catch {
            // Ignore
        }
    }

    public override void SetValue(double[] value) {
	try {
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_);
		// Doubles take 8 bytes each after the 4-byte count, so three times give 4+24=28.
		valueWriter.Write((ushort)(4+8*value.Length));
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

    public override void Set1Value(int index, double value) {
	try {
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_, index);
		// The indexed payload is the single 8-byte double.
		valueWriter.Write((ushort)8);
		valueWriter.Write(value);
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    public override Boolean Equals(Object other) {
	if (!(other is EventInMFTime)) { return false; }
	return handle_ == ((EventInMFTime)other).handle_;
    }

    public Boolean Equals(EventInMFTime other) {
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
