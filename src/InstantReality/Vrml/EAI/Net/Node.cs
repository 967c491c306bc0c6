/*
 * The public node object handed to callers, a thin wrapper around an InternalNode. Field lookups
 * and Type go through the inner object and throw InvalidNodeException once the wrapper is
 * disposed. Disposing releases the node through the browser, and the finalizer does the same if
 * Dispose was never called. Equality and hashing go by the node handle.
 */
using System;
using Vrml.EAI;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Net {
// class Node
internal sealed class Node : global::Vrml.EAI.Node, IDisposable {
    internal Node(InternalNode internalNode) {
	internalNode_ = internalNode;
    }

    internal int Handle {
	get {
	    // A disposed node gives 0, which the callers turn into InvalidNodeException.
	    return internalNode_!=null ? internalNode_.handle_ : 0;
	}
    }

    public override string Type {
        get {
            if (internalNode_==null) {
                throw new InvalidNodeException();
            }
	    return internalNode_.type_;
        }
    }

    ~Node() {
        Dispose();
    }

    /// <summary>
    /// Exceptions from ReleaseNode are dropped and the reference is cleared in finally, so a second
    /// Dispose, or the finalizer after Dispose, does nothing.
    /// </summary>
    public override void Dispose() {
        try {
            if (internalNode_!=null) {
                internalNode_.browser_.ReleaseNode(this);
            }
        } catch {
            // Ignore
        } finally {
            internalNode_ = null;
            GC.SuppressFinalize(this);
        }
    }

    public override EventIn GetEventIn(String name) {
	if (internalNode_==null) {
	    throw new InvalidNodeException();
	}
	return internalNode_.GetEventIn(name);
    }

    public override EventOut GetEventOut(String name) {
	if (internalNode_==null) {
	    throw new InvalidNodeException();
	}
	return internalNode_.GetEventOut(name);
    }

    public override bool Equals(Object other) {
	if (!(other is Node)) { return false; }
	Node otherNode = (Node)other;
	// A disposed node equals no node, not even itself, since it no longer has a handle.
	if (internalNode_==null || otherNode.internalNode_==null) {
	    return false;
	}
	return internalNode_.handle_ == otherNode.internalNode_.handle_;
    }

    public bool Equals(Node other) {
	if (other==null || internalNode_==null || other.internalNode_==null) {
	    return false;
	}
	return internalNode_.handle_ == other.internalNode_.handle_;
    }

    public override int GetHashCode() {
	return internalNode_!=null ? internalNode_.handle_ : 0;
    }

    internal InternalNode internalNode_;
}
}
