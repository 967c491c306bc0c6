/*
 * Sends multi-value colour fields to a browser: each instance wraps a browser and a field handle.
 * Its setters write values into the browser's shared set-value request and then ask the browser to
 * send them. SetValue replaces the whole field and Set1Value writes one indexed element. Both
 * first check that the first three components of each colour lie in 0..1. I/O failures come back
 * as ConnectionException, the finalizer unregisters the field handle, and equality and hashing go
 * by handle alone.
 */
using System;
using System.IO;
using Hermes;
using InstantReality.AEI;

namespace InstantReality.Vrml.EAI.Net.Field {
// class EventInMFColor
internal sealed class EventInMFColor : global::Vrml.EAI.Field.EventInMFColor {
    internal EventInMFColor(Browser browser, int handle) {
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
    /// This runs on the finalizer thread, so any exception from the unregister call is swallowed;
    /// an exception escaping a finalizer would end the process.
    /// </summary>
    ~EventInMFColor() {
        try {
            browser_.UnregisterField(handle_);
        } catch {
            // Ignore
        }
    }

    public override void SetValue(float[][] value) {
	int n;
	try {
	    // Validation runs over all entries first, so an out-of-range component throws before
	    // anything enters the shared request.
	    for (n = 0; n < value.Length; n++) {
		if (value[n][0]<0 || value[n][0]>1) {
		    throw new ArgumentOutOfRangeException("value");
		}
		if (value[n][1]<0 || value[n][1]>1) {
		    throw new ArgumentOutOfRangeException("value");
		}
		if (value[n][2]<0 || value[n][2]>1) {
		    throw new ArgumentOutOfRangeException("value");
		}
	    }
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_);
		// This is the payload's byte count: a 4-byte element count plus 12 bytes (three floats)
		// per colour, so two colours give 4+24=28.
		valueWriter.Write((ushort)(4+12*value.Length));
		valueWriter.Write(value.Length);
		for (n = 0; n < value.Length; n++) {
		    valueWriter.Write(value[n][0]);
		    valueWriter.Write(value[n][1]);
		    valueWriter.Write(value[n][2]);
		}
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    public override void Set1Value(int index, float[] value) {
	try {
	    if (value[0]<0 || value[0]>1) {
		throw new ArgumentOutOfRangeException("value");
	    }
	    if (value[1]<0 || value[1]>1) {
		throw new ArgumentOutOfRangeException("value");
	    }
	    if (value[2]<0 || value[2]>1) {
		throw new ArgumentOutOfRangeException("value");
	    }
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_, index);
		valueWriter.Write((ushort)12);
		valueWriter.Write(value[0]);
		valueWriter.Write(value[1]);
		valueWriter.Write(value[2]);
		browser_.SendFieldValues();
	    }
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    public override Boolean Equals(Object other) {
	if (!(other is EventInMFColor)) { return false; }
	return handle_ == ((EventInMFColor)other).handle_;
    }

    public Boolean Equals(EventInMFColor other) {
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
