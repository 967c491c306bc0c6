/*
 * Sends multi-value node fields, where each node travels as its integer browser handle. SetValue
 * accepts a null array, sent as an empty payload, and null elements, sent as handle 0. A disposed
 * node, whose Handle is 0, raises InvalidNodeException. Nodes that are not this library's Node
 * type fail the cast and are also reported as InvalidNodeException. Queued values go into the
 * browser's shared request under its lock and are then sent.
 */
using System;
using System.IO;
using Hermes;
using InstantReality.AEI;
using Vrml.EAI;

namespace InstantReality.Vrml.EAI.Net.Field {
// class EventInMFNode
internal sealed class EventInMFNode : global::Vrml.EAI.Field.EventInMFNode {
    internal EventInMFNode(Browser browser, int handle) {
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

    ~EventInMFNode() {
        try {
            browser_.UnregisterField(handle_);
        } catch {
            // Ignore
        }
    }

    public override void SetValue(global::Vrml.EAI.Node[] nodes) {
	int handle;
	try {
	    // Every node is checked before anything is queued, so a bad one leaves the shared
	    // request as it was.
	    for (int n = 0; nodes != null && n < nodes.Length; n++) {
		if (nodes[n] != null && ((Node)nodes[n]).Handle == 0) {
		    throw new InvalidNodeException();
		}
	    }
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_);
                if (nodes==null) {
 		    // A null array is written as a bare zero length with no count word.
 		    valueWriter.Write((ushort)0);
                } else {
		    // The length is 4 bytes for the count plus a 4-byte handle per node, so two nodes give
		    // 12.
		    valueWriter.Write((ushort)(4+4*nodes.Length));
		    valueWriter.Write(nodes.Length);
		    for (int n = 0; n < nodes.Length; n++) {
                        if (nodes[n]==null) {
                            handle = 0;
                        } else {
                            handle = ((Node)nodes[n]).Handle;
                            if (handle==0) {
                                throw new InvalidNodeException();
                            }
                        }
			valueWriter.Write(handle);
		    }
		}
		browser_.SendFieldValues();
	    }
	} catch (InvalidCastException) {
	    throw new InvalidNodeException();
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    /// <summary>
    /// As in SetValue, the handle is resolved before the lock, so an invalid node throws before
    /// anything is queued.
    /// </summary>
    public override void Set1Value(int index, global::Vrml.EAI.Node node) {
	try {
	    int handle;
            // A null node is sent as handle 0, while a disposed node (also Handle 0) is refused.
            if (node==null) {
                handle = 0;
            } else {
                handle = ((Node)node).Handle;
                if (handle==0) {
                    throw new InvalidNodeException();
                }
            }
	    SetValueRequest setValueRequest = browser_.GetSetValueRequest();
	    lock (setValueRequest) {
		BigEndianBinaryWriter valueWriter =
		    setValueRequest.AddValue(handle_, index);
		// The indexed entry's payload is just the one 4-byte handle.
		valueWriter.Write((ushort)4);
		valueWriter.Write(handle);
		browser_.SendFieldValues();
	    }
	} catch (InvalidCastException) {
	    throw new InvalidNodeException();
	} catch (IOException e) {
	    throw new global::Vrml.EAI.ConnectionException(e.Message);
	}
    }

    public override Boolean Equals(Object other) {
	if (!(other is EventInMFNode)) { return false; }
	return handle_ == ((EventInMFNode)other).handle_;
    }

    public Boolean Equals(EventInMFNode other) {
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
