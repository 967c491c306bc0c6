/*
 * Sends a node reference to a browser-side field by writing the referenced node's integer handle,
 * with 0 standing for no node. Only nodes of this library's Node type can be sent; anything else,
 * or a node whose handle is 0, raises InvalidNodeException.
 */
using System;

namespace InstantReality.Vrml.EAI.Net.Field {

internal class EventInSFNode : global::Vrml.EAI.Field.EventInSFNode {
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventInSFNode(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  ~EventInSFNode() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  public override void SetValue(global::Vrml.EAI.Node node) {
    try {
      //  Check the value.
      int value;
      // A null node is encoded as handle 0, which is why a real node with handle 0 is rejected
      // below: it could not be told apart from null.
      if (node == null) {
        value = 0;
      } else {
        value = ((Node)node).Handle;
        if (value == 0) {
          throw new global::Vrml.EAI.InvalidNodeException();
        }
      }

      InstantReality.AEI.SetValueRequest request = browser_.GetSetValueRequest();
      lock (request) {
	Hermes.BigEndianBinaryWriter writer = request.AddValue(handle_);

        //  Write length in bytes.
        writer.Write((ushort)4);

        //  Write value.
        writer.Write(value);

        //  Send request and read acknowledgment.
	browser_.SendFieldValues();
      }
    } catch (InvalidCastException) {
      // Reached when the cast to Node fails because the node is of another implementation.
      throw new global::Vrml.EAI.InvalidNodeException();
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override bool Equals(object other) {
    if (!(other is EventInSFNode)) return false;
    return handle_ == ((EventInSFNode)other).handle_;
  }
  public bool Equals(EventInSFNode other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode () {
    return handle_;
  }
}

} // namespace
