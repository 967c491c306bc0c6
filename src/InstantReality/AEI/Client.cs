using System;
using System.Collections;
using System.Threading;

using Hermes;
using System.Net;
using System.Net.Sockets;
using System.IO;

//
// Workflows:
//
// - registerNode
//    SETS: requestID_++ requestID_
//    SENDS: RegisterNode_Request -> requestID_
//    WAITS FOR: RegisterNode_Reply
//
// - unregisterNode
//    SETS: requestID_++ requestID_
//    SENDS: HandleEvent(HandleEvent.TYPE_UNREGISTER_NODE) -> requestID, nodeHandle
//
// - registerField
//    SETS: requestID_++ requestID_
//    SENDS: RegisterField_Request -> requestID, nodeHandle, slot, accessType
//    WAITS FOR: RegisterField_Reply -> fieldHandle
//
// - unregisterField
//    SETS: requestID_++ requestID_
//    SENDS: HandleEvent(HandleEvent.TYPE_UNREGISTER_FIELD) -> requestID, fieldHandle

namespace InstantReality.AEI {

    /// <summary>
    /// Client API for controlling a remote X3D-enabled application.
    /// </summary>
    internal class Client {

	/// <summary>
	/// Starts at 1, so 0 stays free for messages not tied to a request. The counter isn't locked,
	/// so concurrent callers may need outside synchronization.
	/// </summary>
	int lastRequestID_ = 1;

	private TcpClient client_ = null;
	/// <summary>
	/// Shared by the sending callers and the receive thread. Reads happen only on the receive
	/// thread after the handshake.
	/// </summary>
	protected NetworkStream stream_ = null;

	// Make sure all SetValueRequests are buffered before flushing it
	protected bool beginUpdate_ = false;
	/// <summary>
	/// One reusable batch. SendFieldValues clears it after sending, so values queued later start a
	/// fresh batch.
	/// </summary>
	protected SetValueRequest setValueRequest_ = new SetValueRequest ();


	/// <summary>
	/// Maps request IDs to replies. The receive thread fills it; WaitForReply drains it under the
	/// same lock.
	/// </summary>
	Hashtable replies_ = new Hashtable ();
	Thread receiveThread_ = null;
	/// <summary>
	/// Set when ReceiveThread ends, so no reply can come any more.
	/// </summary>
	volatile bool closed_ = false;

	internal delegate void OutSlotDelegate (double ts);
	/// <summary>
	/// Maps an out-slot handle to the callback for that slot. Access is locked because the listener
	/// thread reads it.
	/// </summary>
	protected Hashtable outSlotDelegates_ = new Hashtable ();

	Queue outSlotChangedEventQueue_ = new Queue ();
	Thread listenerThread_ = null;

	Queue browserEventQueue_ = new Queue ();
	Thread browserListenerThread_ = null;
	
	/// <summary>
	/// Starts signalled so the first batch goes out at once. Each later send waits for the
	/// SetValueReply to the previous batch, so at most one batch is in flight.
	/// </summary>
	AutoResetEvent sendValuesFlag_ = new AutoResetEvent (true);

	protected Client () {}

	/// <summary>
	/// Open a connection to the browser at the given address and port.
	/// </summary>
	protected void open (IPAddress address, int port) {

	    // Order matters here. The handshake runs synchronously before any thread starts, so the
	    // hello reply can't be taken by ReceiveThread.
	    try {
		client_ = new TcpClient (address.AddressFamily);
		client_.Connect (address, port);
		// Disables Nagle batching, so small request messages aren't held back while a caller waits
		// for the reply.
		client_.NoDelay = true;
		stream_ = client_.GetStream ();
		
		// Announces protocol version 2.0. The viewer must answer with major version 2 or the
		// connection is dropped.
		HelloEvent myHello = new HelloEvent ("AEI", ".Net EAI Client", 2, 0);
		myHello.Send (stream_);
		
		Hermes.Event ev = Hermes.Event.Receive (stream_);
		// Throws InvalidCastException when the first reply isn't a hello.
		myHello = (HelloEvent) ev;
		
		if (myHello.VersionMajor != 2)
		    throw new IOException ("Incompatible EAI version");
		
		// The AEI message types register in BaseEvent's static fields; that must be done before
		// the receive thread reads the first of them.
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor (typeof (BaseEvent).TypeHandle);

		// The dispatch threads start before the receive thread, so events already waiting in the
		// socket always have a consumer.
		listenerThread_ = new Thread (new ThreadStart (this.ListenerThread));
		browserListenerThread_ = new Thread (new ThreadStart (this.BrowserListenerThread));
		receiveThread_ = new Thread (new ThreadStart (this.ReceiveThread));

		listenerThread_.Name = "InstantReality.AEI.Client Listener Thread";
		listenerThread_.IsBackground = true;
		listenerThread_.Start ();
		browserListenerThread_.Name = "InstantReality.AEI.Client BrowserListener Thread";
		browserListenerThread_.IsBackground = true;
		browserListenerThread_.Start ();

		receiveThread_.Name = "InstantReality.AEI.Client Receive Thread";
		receiveThread_.IsBackground = true;
		// Raised priority keeps replies flowing, so callers blocked in WaitForReply or
		// SendFieldValues aren't starved.
		receiveThread_.Priority = ThreadPriority.AboveNormal;

		receiveThread_.Start ();
 	    }
	    catch (Exception) {
		// The partly opened connection and threads are released, then the original exception
		// is rethrown.
		try { Dispose (); }
		catch { }

		throw;
	    }
	}

	~Client () { Dispose (); }

	/// <summary>
	/// Teardown order matters. A final SHUTDOWN notification goes out, then the browser listener
	/// stops, then the socket closes, which ends ReceiveThread through an IOException, and only
	/// then is it joined.
	/// </summary>
	public virtual void Dispose () {

	    if (browserListenerThread_ != null) {

		// give listeners a chance to pick up a final notification
		callListeners (BrowserEvent.ACTION_SHUTDOWN);

		// Interrupt wakes the thread in Monitor.Wait and it leaves through
		// ThreadInterruptedException. If it is mid-callback, the interrupt takes effect at its
		// next wait.
		try {
		    browserListenerThread_.Interrupt ();
		    browserListenerThread_.Join ();
		}
		catch {}
	    }

	    if (client_ != null) {
		// Closing the socket is the only way ReceiveThread is stopped, so this must come before
		// the Join below, or Join blocks forever.
		try { client_.Close (); }
		catch {}
	    }

	    if (receiveThread_ != null) {
		try { receiveThread_.Join (); }
		catch {}
	    }
	    
	    // Stopped last, after ReceiveThread has ended, so no new out-slot events can arrive after
	    // it is gone.
	    if (listenerThread_ != null) {
		try {
		    listenerThread_.Interrupt ();
		    listenerThread_.Join ();
		}
		catch {}
	    }

	    // The fields are cleared, so a second Dispose, for example from the finalizer, skips every
	    // step.
	    listenerThread_ = null;
	    browserListenerThread_ = null;
	    receiveThread_ = null;
	    client_ = null;
	    stream_ = null;

	    GC.SuppressFinalize (this);
	}
	
	public int CreateRequestID () {
	    return lastRequestID_++;
	}
	
	/// <summary>
	/// Blocks until the viewer answers, or throws IOException once the connection is gone.
	/// </summary>
	public RegisterNodeReply RegisterNode (int executionContextHandle, string nodeName) {
    
	    int reqID = CreateRequestID();

	    RegisterNodeRequest req = new RegisterNodeRequest (reqID, nodeName);
	    req.Send (stream_);

	    return (RegisterNodeReply) WaitForReply(reqID);
	}

	/// <summary>
	/// Fire and forget. The viewer sends no reply, so nothing is waited for.
	/// </summary>
	public void UnregisterNode (int handle) {
    
	    HandleEvent req = new HandleEvent (CreateRequestID (), HandleEvent.TYPE_UNREGISTER_NODE, handle);
	    req.Send (stream_);
	}
    
	/// <summary>
	/// The viewer's reply carries the field handle. It is matched to this call by reqID.
	/// </summary>
	public RegisterFieldReply RegisterField (
		int node,
		string slot,
		short accessType) {
    
	    int reqID = CreateRequestID ();

	    RegisterFieldRequest req = new RegisterFieldRequest (reqID, node, slot, accessType);
	    req.Send (stream_);

	    return (RegisterFieldReply) WaitForReply(reqID);
	}

	/// <summary>
	/// Fire and forget, like UnregisterNode.
	/// </summary>
	public void UnregisterField (int handle) {
    
	    HandleEvent req = new HandleEvent (CreateRequestID (), HandleEvent.TYPE_UNREGISTER_FIELD, handle);
	    req.Send (stream_);
	}

	internal SetValueRequest GetSetValueRequest () {
	    return setValueRequest_;
	}

	/// <summary>
	/// While an update is open (beginUpdate_), values pile up until the batch reaches 8192 in Size,
	/// then one chunk is sent. An empty batch is never sent.
	/// </summary>
	public virtual void SendFieldValues () {

	    int size = setValueRequest_.Size;

	    if (size <= 0 || (beginUpdate_ && size < 8192))
		return;

	    // Each flush gets a new request ID. The reply is consumed by ReceiveThread only to re-arm
	    // sendValuesFlag_.
	    setValueRequest_.RequestID = CreateRequestID();
    
	    // Blocks until the previous batch is acknowledged or the connection is gone.
	    if (closed_)
		throw new IOException ("Connection closed");
	    sendValuesFlag_.WaitOne ();
	    setValueRequest_.Send (stream_);
	    setValueRequest_.Clear ();
	}

	/// <summary>
	/// The only reader of stream_ after the handshake. It routes each message: set-value acks
	/// re-arm sending, notifications go to the queues, anything else is stored as a reply.
	/// </summary>
	private void ReceiveThread () {
	    try {
    
		while (true) {
		    Hermes.Event res = Hermes.Event.Receive(stream_);

		    // Checked before the general BaseEvent case, since every reply type derives from
		    // BaseEvent and would otherwise land in replies_.
		    if (res is SetValueReply) {
			sendValuesFlag_.Set ();
			continue;
		    }

		    if (res is OutSlotChangedEvent) {
			OutSlotChangedEvent outslotChangedEvent = (OutSlotChangedEvent) res;

			PushEvent (outslotChangedEvent);
			continue;
		    }

		    if (res is BrowserEvent) {
			BrowserEvent browserEvent = (BrowserEvent) res;

			PushEvent (browserEvent);
			continue;
		    }

		    if (res is BaseEvent) {
			BaseEvent br = (BaseEvent) res;

			lock (replies_) {

			    // Hashtable.Add throws on a duplicate request ID. That exception is not caught
			    // here, so it ends the thread.
			    replies_.Add(br.RequestID,br);
			    Monitor.PulseAll(replies_);
			}
		    }
		}
	    }
	    catch (IOException) {

		// Socket loss, including the one caused by Dispose closing the socket, becomes a
		// CONNECTION_ERROR notification for listeners.
		PushEvent (new BrowserEvent (0, BrowserEvent.ACTION_CONNECTION_ERROR));
		return;
	    }
	    catch (ObjectDisposedException) {
		// Dispose closed the socket between two reads.
		return;
	    }
	    catch (ThreadAbortException) {
		return;
	    }
	    finally {
		// Wakes the callers waiting for a reply or for the previous batch's acknowledgement.
		lock (replies_) {
		    closed_ = true;
		    Monitor.PulseAll (replies_);
		}
		sendValuesFlag_.Set ();
	    }
	}

	/// <summary>
	/// Waits with no timeout while the connection stands; once it is gone, a missing reply throws
	/// IOException. Threads waiting for other IDs wake on every PulseAll and check again, and the
	/// found reply is removed so the table doesn't grow.
	/// </summary>
	public BaseEvent WaitForReply (int requestID) {

	    BaseEvent result;

	    lock (replies_) {
		do {
		    result = (BaseEvent) replies_[requestID];

		    if (result == null) {
			if (closed_)
			    throw new IOException ("Connection closed");
			Monitor.Wait (replies_);
		    }
		}
		while (result == null);

		replies_.Remove (requestID);
	    }

	    return result;
	}

	/// <summary>
	/// Runs callbacks off the receive thread, so a slow handler delays later notifications but
	/// never the reading of replies.
	/// </summary>
	private void ListenerThread () {
	    
	    try {
		do {
		    OutSlotChangedEvent outSlotChangedEvent;

		    lock (outSlotChangedEventQueue_) {
			while (outSlotChangedEventQueue_.Count <= 0)
			    Monitor.Wait (outSlotChangedEventQueue_);

			outSlotChangedEvent = (OutSlotChangedEvent) outSlotChangedEventQueue_.Dequeue ();
		    }

		    OutSlotDelegate listener;

		    lock (outSlotDelegates_) {
			// Events for a slot with no callback, for example one already unregistered, are
			// dropped.
			listener = (OutSlotDelegate) outSlotDelegates_[outSlotChangedEvent.OutSlot];
		    }

		    if (listener != null) {
			// Callback exceptions are swallowed, so one failing handler doesn't stop delivery to
			// the others.
			try {
			    listener (outSlotChangedEvent.Timestamp);
			}
			catch {}
		    }
		}
		while (true);
	    }
	    catch (ThreadInterruptedException) {
	    }
	    catch (ThreadAbortException) {
	    }
	}

	private void PushEvent (OutSlotChangedEvent outSlotChangedEvent) {

	    lock (outSlotChangedEventQueue_) {
		outSlotChangedEventQueue_.Enqueue (outSlotChangedEvent);
		Monitor.Pulse (outSlotChangedEventQueue_);
	    }
	}

	/// <summary>
	/// Delivers browser notifications in arrival order, separately from field notifications.
	/// </summary>
	private void BrowserListenerThread () {
	    try {
		do {
		    BrowserEvent browserEvent;

		    lock (browserEventQueue_) {
			while (browserEventQueue_.Count <= 0)
			    Monitor.Wait (browserEventQueue_);

			browserEvent = (BrowserEvent) browserEventQueue_.Dequeue ();
		    }

		    callListeners (browserEvent.Action);
		}
		while (true);
	    }
	    catch (ThreadInterruptedException) {
	    }
	    catch (ThreadAbortException) {
	    }    
	}

	private void PushEvent (BrowserEvent browserEvent) {
    
	    lock (browserEventQueue_) {
		browserEventQueue_.Enqueue (browserEvent);
		Monitor.Pulse (browserEventQueue_);
	    }
	}

	/// <summary>
	/// Does nothing here. A subclass turns action codes into public events, and it may run on the
	/// listener thread or the thread calling Dispose.
	/// </summary>
	protected virtual void callListeners (int action) {}
    }
}
