/*
 * A network-mode EAI browser that talks to a player through the Client base class. Most calls
 * follow the same path: CreateRequestID, SendEvent (which writes under a lock on stream_), then
 * WaitForReply with the same id, a cast to the expected reply type, and a mapping of status codes
 * to EAI exceptions. Name and Version are cached from the system-info reply, and every system-info
 * query refreshes both. Nodes are shared per handle through a reference-counted cache managed by
 * AcquireNode and ReleaseNode. Browser actions from the base callListeners and per-slot out-slot
 * delegates are routed to subscribers here.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Vrml.EAI;
using Vrml.EAI.Event;
using Hermes;
using InstantReality.AEI;

namespace InstantReality.Vrml.EAI.Net
{
  /// <summary>
  /// Provides a Browser in EAI 'network' mode.
  /// </summary>
  /// <since>2.0</since>
  internal sealed class Browser : Client, global::Vrml.EAI.Browser
  {
    /// <summary>
    /// Only the first read costs a round trip; the same reply also fills version_, so a later
    /// Version read is answered from the cache.
    /// </summary>
    public String Name
    {
      get
      {
        if (name_ == null)
        {
          int id = CreateRequestID();
          SendEvent(new GetSysInfoRequest(id));
          GetSysInfoReply reply = (GetSysInfoReply)WaitForReply(id);

          name_ = reply.Name;
          version_ = reply.Version;
        }

        return name_;
      }
    }

    public String Version
    {
      get
      {
        if (version_ == null)
        {
          int id = CreateRequestID();
          SendEvent(new GetSysInfoRequest(id));
          GetSysInfoReply reply = (GetSysInfoReply)WaitForReply(id);

          name_ = reply.Name;
          version_ = reply.Version;
        }

        return version_;
      }
    }

    /// <summary>
    /// This value is never cached, so each read sends a new system-info request, and it refreshes
    /// name_ and version_ as a side effect.
    /// </summary>
    public float CurrentSpeed
    {
      get
      {
        int id = CreateRequestID();
        SendEvent(new GetSysInfoRequest(id));
        GetSysInfoReply reply = (GetSysInfoReply)WaitForReply(id);

        name_ = reply.Name;
        version_ = reply.Version;

        return reply.CurrentSpeed;
      }
    }

    public float CurrentFrameRate
    {
      get
      {
        int id = CreateRequestID();
        SendEvent(new GetSysInfoRequest(id));
        GetSysInfoReply reply = (GetSysInfoReply)WaitForReply(id);

        name_ = reply.Name;
        version_ = reply.Version;

        return reply.CurrentFrameRate;
      }
    }

    public String WorldURL
    {
      get
      {
        int id = CreateRequestID();
        SendEvent(new GetSysInfoRequest(id));
        GetSysInfoReply reply = (GetSysInfoReply)WaitForReply(id);

        name_ = reply.Name;
        version_ = reply.Version;

        return reply.WorldURL;
      }
    }

    /// <summary>
    /// The description is sent without waiting for any reply, so failures on the player side are
    /// not reported here.
    /// </summary>
    public String Description
    {
      set
      {
        SendEvent(new SetDescriptionEvent(CreateRequestID(),value));
      }
    }

    [Obsolete()]
    private event BrowserDelegate onEvent_ = null;

    /// <summary>
    /// A null stream_ marks a closed connection, and subscribing or unsubscribing then throws
    /// InvalidBrowserException.
    /// </summary>
    public event BrowserEventHandler BrowserEvent
    {
      add
      {
        if (stream_ == null)
          throw new InvalidBrowserException();
        browserEvent_ += value;
      }
      remove
      {
        if (stream_ == null)
          throw new InvalidBrowserException();
        browserEvent_ -= value;
      }
    }

    private event BrowserEventHandler browserEvent_ = null;

    public Browser(IPAddress address, int port)
    {
      try
      {
        // connect to player
        open(address,port);
      }
      catch (SocketException e)
      {
        try
        {
          // release resources
          Dispose();
        }
        finally
        {
          // report socket exception
          throw new ConnectionException(e.Message + " - " + address + ':' + port);
        }
      }
    }

    /// <summary>
    /// Null array entries are sent as handle 0. A non-null entry must be this class's Node with a
    /// nonzero handle; any other Node type fails the cast and surfaces as InvalidNodeException. No
    /// reply is awaited.
    /// </summary>
    public void ReplaceWorld(global::Vrml.EAI.Node[] nodes)
    {
      try
      {
        int[] handles = new int[nodes.Length];
        for (int i = 0; i < nodes.Length; i++)
        {
          global::Vrml.EAI.Node node = nodes[i];
          if (node == null)
          {
            handles[i] = 0;
          }
          else
          {
            Node anode = (Node)node;
            if (anode.Handle == 0)
              throw new InvalidNodeException();
            handles[i] = anode.Handle;
          }
        }
        SendEvent(new ReplaceWorldEvent(CreateRequestID(),handles));
      }
      catch (InvalidCastException e)
      {
        throw new InvalidNodeException(e.Message);
      }
    }

    public void LoadURL(String[] url, String[] parameter)
    {
      // send event
      int id = CreateRequestID();
      SendEvent(new LoadUrlRequest(id,url,parameter));

      // check reply
      StatusReply reply = (StatusReply)WaitForReply(id);
      // STATUS_INVALID_URL gets its own exception, and every other non-OK status is reported as a
      // connection failure.
      if (reply.Status == StatusReply.STATUS_INVALID_URL)
        throw new InvalidURLException("Cannot load any of the URLs");
      if (reply.Status != StatusReply.STATUS_OK)
        throw new ConnectionException();

      // it worked, nothing to return
    }

    /// <summary>
    /// The reply data is a big-endian stream. It holds an int count, then per node an int handle;
    /// handle 0 yields a null entry with no further bytes, and otherwise an int length follows with
    /// that many UTF-8 bytes of type name. Example: count 2, handle 0, handle 7, length 9,
    /// "Transform" gives [null, node 7 of type Transform]. Null data raises InvalidVrmlException.
    /// </summary>
    public global::Vrml.EAI.Node[] CreateVrmlFromString(String vrmlString)
    {
      int id = CreateRequestID();
      SendEvent(new CreateVrmlFromStringRequest(id,vrmlString));

      byte[] data = ((GetValueReply)WaitForReply(id)).Data;
      if (data == null)
        throw new InvalidVrmlException();

      MemoryStream stream = new MemoryStream(data);
      BigEndianBinaryReader reader = new BigEndianBinaryReader(stream);
      int count = reader.ReadInt32();
      Node[] nodes = new Node[count];
      for (int i = 0; i < count; i++)
      {
        int handle = reader.ReadInt32();
        if (handle == 0)
        {
          nodes[i] = null;
        }
        else
        {
          int length = reader.ReadInt32();
          byte[] buffer = reader.ReadBytes(length);
          String type = Encoding.UTF8.GetString(buffer);
          nodes[i] = AcquireNode(handle,type);
        }
      }
      return nodes;
    }

    /// <summary>
    /// The target node must be this class's Node with a nonzero handle. The reply status then maps
    /// to InvalidURLException, InvalidEventInException for an unknown in-slot, or
    /// ConnectionException.
    /// </summary>
    public void CreateVrmlFromURL(String[] url, global::Vrml.EAI.Node node, String eventIn)
    {
      try
      {
        Node anode = (Node)node;
        if (anode.Handle == 0)
          throw new InvalidNodeException();

        // send event
        int id = CreateRequestID();
        SendEvent(new CreateVrmlFromUrlRequest(id,url,anode.Handle,eventIn));

        // check reply
        StatusReply reply = (StatusReply)WaitForReply(id);
        if (reply.Status == StatusReply.STATUS_INVALID_URL)
          throw new InvalidURLException();
        if (reply.Status == StatusReply.STATUS_UNKNOWN_INSLOT)
          throw new global::Vrml.EAI.Field.InvalidEventInException();
        if (reply.Status != StatusReply.STATUS_OK)
          throw new ConnectionException();

        // it worked, nothing to return
      }
      catch (InvalidCastException e)
      {
        throw new InvalidNodeException(e.Message);
      }
    }

    /// <summary>
    /// RegisterNode is called with 0 and the name; a returned handle of 0 means the player knows no
    /// node of that name.
    /// </summary>
    public global::Vrml.EAI.Node GetNode(String nodeName)
    {
      RegisterNodeReply reply = RegisterNode(0,nodeName);
      if (reply.Handle == 0)
        throw new InvalidNodeException("A node with the name \"" + nodeName + "\" does not exist");
      return AcquireNode(reply.Handle,reply.NodeType);
    }

    public void AddRoute(global::Vrml.EAI.Node fromNode, String eventOut, global::Vrml.EAI.Node toNode, String eventIn)
    {
      try
      {
        Node from = (Node)fromNode;
        Node to   = (Node)toNode;
        if ( from.Handle == 0 || to.Handle == 0 )
          throw new InvalidNodeException();

        // send event
        int id = CreateRequestID();
        // The boolean selects adding a route; DeleteRoute sends the same request with false.
        SendEvent(new RouteRequest(id,true,from.Handle,eventOut,to.Handle,eventIn));

        // check reply
        StatusReply reply = (StatusReply)WaitForReply(id);
        if (reply.Status == StatusReply.STATUS_UNKNOWN_INSLOT)
          throw new global::Vrml.EAI.Field.InvalidEventInException();
        if (reply.Status == StatusReply.STATUS_UNKNOWN_OUTSLOT)
          throw new global::Vrml.EAI.Field.InvalidEventOutException();
        if (reply.Status != StatusReply.STATUS_OK)
          throw new ConnectionException();

        // it worked, nothing to return
      }
      catch (InvalidCastException e)
      {
        throw new InvalidNodeException(e.Message);
      }
    }

    public void DeleteRoute(global::Vrml.EAI.Node fromNode, String eventOut, global::Vrml.EAI.Node toNode, String eventIn)
    {
      try
      {
        Node from = (Node)fromNode;
        Node to   = (Node)toNode;
        if ( from.Handle == 0 || to.Handle == 0 )
          throw new InvalidNodeException();

        // send event
        int id = CreateRequestID();
        SendEvent(new RouteRequest(id,false,from.Handle,eventOut,to.Handle,eventIn));

        // check reply
        StatusReply reply = (StatusReply)WaitForReply(id);
        if (reply.Status == StatusReply.STATUS_UNKNOWN_INSLOT)
          throw new global::Vrml.EAI.Field.InvalidEventInException();
        if (reply.Status == StatusReply.STATUS_UNKNOWN_OUTSLOT)
          throw new global::Vrml.EAI.Field.InvalidEventOutException();
        if (reply.Status != StatusReply.STATUS_OK)
          throw new ConnectionException();

        // it worked, nothing to return
      }
      catch (InvalidCastException e)
      {
        throw new InvalidNodeException(e.Message);
      }
    }

    public void BeginUpdate()
    {
      if (stream_ == null)
        throw new InvalidBrowserException();
      // setValueRequest_ serves as the lock that guards beginUpdate_.
      lock(setValueRequest_)
      {
        beginUpdate_ = true;
      }
    }

    public void EndUpdate()
    {
      if (stream_ == null)
        throw new InvalidBrowserException();
      // Clearing the flag and flushing pending values happen under one lock, so no other code that
      // locks setValueRequest_ can run between the two steps.
      lock(setValueRequest_)
      {
        beginUpdate_ = false;
        // send all
        SendFieldValues();
      }
    }

    [Obsolete()]
    public void AddBrowserDelegate(BrowserDelegate browserDelegate)
    {
      if (stream_ == null)
        throw new InvalidBrowserException();
      onEvent_  += browserDelegate;
    }

    [Obsolete()]
    public void RemoveBrowserDelegate(BrowserDelegate browserDelegate)
    {
      if (stream_ == null)
        throw new InvalidBrowserException();
      onEvent_  -= browserDelegate;
    }

    /// <summary>
    /// Player action codes are translated to BrowserEventArgs constants, and unknown codes are
    /// dropped. Each handler list is invoked inside its own empty catch, so an exception from the
    /// obsolete delegates does not keep the new-style handlers from running, and no handler
    /// exception reaches the caller.
    /// </summary>
    protected sealed override void callListeners(int action)
    {
      switch (action)
      {
        case InstantReality.AEI.BrowserEvent.ACTION_INITIALIZED: action = BrowserEventArgs.INITIALIZED; break;
        case InstantReality.AEI.BrowserEvent.ACTION_SHUTDOWN: action = BrowserEventArgs.SHUTDOWN; break;
        case InstantReality.AEI.BrowserEvent.ACTION_URL_ERROR: action = BrowserEventArgs.URL_ERROR; break;
        case InstantReality.AEI.BrowserEvent.ACTION_CONNECTION_ERROR: action = BrowserEventArgs.CONNECTION_ERROR; break;
        default: return;
      }

      if (onEvent_ != null)
      {
        try
        {
          onEvent_(new global::Vrml.EAI.Event.BrowserEvent(this,action));
        }
        catch
        {
        }
      }

      if (browserEvent_ != null)
      {
        try
        {
          browserEvent_(this,new BrowserEventArgs(action));
        }
        catch
        {
        }
      }
    }

    public int GetFieldSize(int handle)
    {
      int id = CreateRequestID();
      SendEvent(new GetSizeRequest(id,handle));
      return ((GetSizeReply)WaitForReply(id)).Size;
    }

    public byte[] GetFieldValue(int field)
    {
      return GetFieldValue(field,-1);
    }

    /// <summary>
    /// The two value getters differ only in which request argument carries the caller's number; the
    /// other argument is always -1.
    /// </summary>
    public byte[] GetFieldValue(int field, int component)
    {
      int id = CreateRequestID();
      SendEvent(new GetValueRequest(id,field,-1,(short)component));
      return ((GetValueReply)WaitForReply(id)).Data;
    }

    public byte[] Get1FieldValue(int field, int index)
    {
      int id = CreateRequestID();
      SendEvent(new GetValueRequest(id,field,index,-1));
      return ((GetValueReply)WaitForReply(id)).Data;
    }

    /// <summary>
    /// Locking stream_ keeps concurrent requests from interleaving bytes on the socket. Any send
    /// failure is rewrapped as ConnectionException carrying the original message.
    /// </summary>
    private void SendEvent(Hermes.Event e)
    {
      if (stream_ == null)
        throw new InvalidBrowserException();
      try
      {
        lock(stream_)
        {
          e.Send(stream_);
        }
      }
      catch (Exception e1)
      {
        throw new ConnectionException(e1.Message);
      }
    }

    /// <summary>
    /// The player is told about a slot only when its first delegate arrives; later delegates for
    /// the same slot are just combined locally. A missing Hashtable key reads as null.
    /// </summary>
    public void RegisterOutSlotInterest(int outSlot, OutSlotDelegate outSlotDelegate)
    {
      if (stream_ == null)
        throw new InvalidBrowserException();
      OutSlotDelegate del = (OutSlotDelegate)outSlotDelegates_[outSlot];
      if (del == null)
      {
        outSlotDelegates_[outSlot] = outSlotDelegate;
        SendEvent(new HandleEvent(CreateRequestID(),HandleEvent.TYPE_REGISTER_OUTSLOT_INTEREST,outSlot));
      }
      else
      {
        del += outSlotDelegate;
        outSlotDelegates_[outSlot] = del;
      }
    }

    /// <summary>
    /// When removal leaves no delegate, the slot entry is dropped and the player is told to stop
    /// sending that slot's events; otherwise the reduced delegate is stored back.
    /// </summary>
    public void DisposeOutSlotInterest(int outSlot, OutSlotDelegate outSlotDelegate)
    {
      if (stream_ == null)
        throw new InvalidBrowserException();
      OutSlotDelegate del = (OutSlotDelegate)outSlotDelegates_[outSlot];
      del -= outSlotDelegate;
      if (del == null)
      {
        outSlotDelegates_.Remove(outSlot);
        SendEvent(new HandleEvent(CreateRequestID(),HandleEvent.TYPE_UNREGISTER_OUTSLOT_INTEREST,outSlot));
      }
      else
        outSlotDelegates_[outSlot] = del;
    }

    public override void SendFieldValues()
    {
      if (stream_ == null)
        throw new InvalidBrowserException();
      // send all
      base.SendFieldValues();
    }

    /// <summary>
    /// Synchronized on this instance, so lookup, count increment and insertion cannot interleave
    /// with ReleaseNode. A cache hit increments the shared InternalNode's count and returns a new
    /// Node wrapper around it. The cache itself is created lazily on the first call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public Node AcquireNode(int handle, String type)
    {
      InternalNode inode = null;
      if (nodeCache_ != null)
      {
        inode = (InternalNode)nodeCache_[handle];
        if (inode != null)
        {
          ++inode.refCounter_;
          return new Node(inode);
        }
      }
      else
      {
        nodeCache_ = new Hashtable();
      }
      inode = new InternalNode(this,handle,type);
      nodeCache_[handle] = inode;
      return new Node(inode);
    }

    /// <summary>
    /// The cache entry is removed only when the count reaches zero, but UnregisterNode is sent on
    /// every release. IOException from that call is swallowed.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    internal void ReleaseNode(Node node)
    {
      try
      {
        InternalNode inode = node.internalNode_;
        --inode.refCounter_;

        if (0 == inode.refCounter_)
        {
          nodeCache_.Remove(inode.handle_);
        }

        UnregisterNode(inode.handle_);
      }
      catch (IOException)
      {}
    }

    /// <summary>
    /// Cached from the first system-info reply; null until then.
    /// </summary>
    private String name_ = null;

    private String version_ = null;

    /// <summary>
    /// Maps handle to InternalNode, so wrappers for the same player node share one reference count.
    /// </summary>
    private Hashtable nodeCache_ = null;
  }

}
