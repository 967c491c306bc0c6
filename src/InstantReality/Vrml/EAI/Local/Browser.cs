using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Vrml.EAI;
using Vrml.EAI.Event;

namespace InstantReality.Vrml.EAI.Local
{
	/// <summary>
	/// Wraps one native browser handle. A zero browser_ marks the object as disposed or invalid,
	/// and every public member then throws InvalidBrowserException before touching native code.
	/// </summary>
	internal sealed class Browser : global::Vrml.EAI.Browser, IDisposable
	{
		public IntPtr browser_ = IntPtr.Zero;		///< unmanaged pair
		public IntPtr listener_ = IntPtr.Zero;		///< evtl. events listener
		string name_ = null;
		string version_ = null;

		[DllImport("dotNET_link",EntryPoint="dotNet_Free",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_Free(
			IntPtr pointer);												///< free any pointer

		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_Release",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_Dispose(
			IntPtr browser);												///< release browser

		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_GetName",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr internal_GetName(
			IntPtr browser);												///< get name of the VRML browser
		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_GetVersion",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr internal_GetVersion(
			IntPtr browser);												///< get version of the VRML browser

		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_GetCurrentSpeed",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern float internal_GetCurrentSpeed(
			IntPtr browser);												///< get the current speed
		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_GetCurrentFrameRate",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern double internal_GetCurrentFrameRate(
			IntPtr browser);												///< get the current frame rate

		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_GetWorldURL",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr internal_GetWorldURL(
			IntPtr browser);												///< get URL of current VRML world

		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_ReplaceWorld",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_ReplaceWorld(
			IntPtr browser,
			int numNodes,
			IntPtr[] nodes);												///< replace current VRML world

		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_LoadURL",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_LoadURL(
			IntPtr browser,
			int numUrls,
			string[] url,
			int numParams,
			string[] param);												///< load new VRML world from the net
		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_SetDescription",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_SetDescription(
			IntPtr browser,
			string description);											///< set description of the browser


		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_CreateVrmlFromString",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern int internal_CreateVrmlFromString(
			IntPtr browser,
			string vrmlString,
			out int numNodes,
			out IntPtr nodes);												///< create new VRML nodes from string
		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_CreateVrmlFromURL",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern int internal_CreateVrmlFromURL(
			IntPtr browser,
			int numUrls,
			string[] url,
			IntPtr node,
			string eventIn);												///< create new VRML nodes from net
																			///< and deliver the results to the given events
		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_GetNode",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr internal_GetNode(
			IntPtr browser,
			string nodeName);												///< get VRML node with the given name

		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_AddRoute",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern int internal_AddRoute(
			IntPtr fromNode,
			string eventOut,
			IntPtr toNode,
			string eventIn);												///< create ROUTE(s)
		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_DeleteRoute",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern int internal_DeleteRoute(
			IntPtr fromNode,
			string eventOut,
			IntPtr toNode,
			string eventIn);												///< delete ROUTE(s)

		private delegate void RaiseEventDelegate(
			int action);

		/// <summary>
		/// Kept in a field so the delegate handed to native code is not collected while the native
		/// listener can still call it. It is cleared only after StopEvents.
		/// </summary>
		private RaiseEventDelegate raiseEventDelegate_ = null;
		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_StartEvents",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr internal_StartEvents(
			IntPtr browser,
			RaiseEventDelegate raiseEventDelegate);							///< register callback for browser events
		[DllImport("dotNET_link",EntryPoint="dotNet_Browser_StopEvents",CharSet = CharSet.Unicode,CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_StopEvents(
			IntPtr browser,
			IntPtr listener);												///< unregister callback

		/// <summary>
		/// Field type codes the native field lookups report; the same numbers as
		/// Vrml.EAI.Field.BaseField's.
		/// </summary>
		internal enum FieldTypes
		{
			SFBool = global::Vrml.EAI.Field.BaseField.SFBool,
			SFColor = global::Vrml.EAI.Field.BaseField.SFColor,
			SFFloat = global::Vrml.EAI.Field.BaseField.SFFloat,
			SFImage = global::Vrml.EAI.Field.BaseField.SFImage,
			SFInt32 = global::Vrml.EAI.Field.BaseField.SFInt32,
			SFNode = global::Vrml.EAI.Field.BaseField.SFNode,
			SFRotation = global::Vrml.EAI.Field.BaseField.SFRotation,
			SFString = global::Vrml.EAI.Field.BaseField.SFString,
			SFTime = global::Vrml.EAI.Field.BaseField.SFTime,
			SFVec2f = global::Vrml.EAI.Field.BaseField.SFVec2f,
			SFVec3f = global::Vrml.EAI.Field.BaseField.SFVec3f,
			MFColor = global::Vrml.EAI.Field.BaseField.MFColor,
			MFFloat = global::Vrml.EAI.Field.BaseField.MFFloat,
			MFInt32 = global::Vrml.EAI.Field.BaseField.MFInt32,
			MFNode = global::Vrml.EAI.Field.BaseField.MFNode,
			MFRotation = global::Vrml.EAI.Field.BaseField.MFRotation,
			MFString = global::Vrml.EAI.Field.BaseField.MFString,
			MFTime = global::Vrml.EAI.Field.BaseField.MFTime,
			MFVec2f = global::Vrml.EAI.Field.BaseField.MFVec2f,
			MFVec3f = global::Vrml.EAI.Field.BaseField.MFVec3f,
		}

		/// <summary>
		/// Maps a native node pointer to the one InternalNode shared by all wrappers of that
		/// pointer. It is created lazily by AcquireNode and emptied on Dispose.
		/// </summary>
		Hashtable nodeCache_ = null;

		public Browser(
			IntPtr browser)
		{
			browser_ = browser;
		}

		/// <summary>
		/// The Name property contains the name or type of the VRML browser
		/// in which the current world is loaded.
		/// </summary>
		public string Name{
			get {
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				if(name_ == null) {
					// The native string is copied into managed memory and then freed with
					// dotNet_Free. The result is cached until Dispose.
					IntPtr marshalledName = internal_GetName(browser_);
					name_ = Marshal.PtrToStringUni(marshalledName);
					internal_Free(marshalledName);
				}

				return name_;
			}
		}

		/// <summary>
		/// The Version property contains the version number of the VRML browser
		/// in which the current world is loaded.
		/// </summary>
		public string Version{
			get{
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				if(version_ == null) {
					IntPtr marshalledVersion = internal_GetVersion(browser_);
					version_ = Marshal.PtrToStringUni(marshalledVersion);
					internal_Free(marshalledVersion);
				}

				return version_;
			}
		}

		/// <summary>
		/// The CurrentSpeed property contains the scene's rendering speed (meters/second)
		/// as measured by the VRML browser.
		/// </summary>
		public float CurrentSpeed{
			get{
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				return internal_GetCurrentSpeed(browser_);
			}
		}

		/// <summary>
		/// The CurrentFrameRate property contains the number of frames per second that
		/// the VRML browser paints.
		/// </summary>
		public float CurrentFrameRate{
			get{
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				// Native code reports a double, which is narrowed to float to match the override.
				return (float)internal_GetCurrentFrameRate(browser_);
			}
		}

		/// <summary>
		/// The WorldURL property contains the URL of the VRML file that is currently
		/// loaded or an empty string if the world URL is unknown.
		/// </summary>
		public string WorldURL{
			get{
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				// Not cached, because the world can be replaced. Each read asks native code and
				// frees its buffer after copying.
				IntPtr marshalledWorldURL = internal_GetWorldURL(browser_);
				string result = Marshal.PtrToStringUni(marshalledWorldURL);
				internal_Free(marshalledWorldURL);
				return result;
			}
		}

		/// <summary>
		/// The Description property sets the window title of the VRML browser.
		/// </summary>
		public string Description{
			set{
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				// A null title is rejected here and never reaches native code.
				if (value == null) {
					throw new NullReferenceException("value");
				}

				internal_SetDescription(browser_, value);
			}
		}

		/// <summary>
		/// Occurs when the VRML browser raises an event.
		/// </summary>
		public event BrowserEventHandler BrowserEvent
		{
			add{
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				lock (this) {
					// Both event styles share one native listener. It is started only when the
					// first handler of either kind arrives.
					if (onEvent_ == null && browserEvent_ == null) {
						if(raiseEventDelegate_ == null) {
							raiseEventDelegate_ = new RaiseEventDelegate(RaiseEvent);
						}
						listener_ = internal_StartEvents(browser_,raiseEventDelegate_);
					}
					browserEvent_ += value;
				}
			}
			remove{
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				lock (this) {
					browserEvent_ -= value;
					// The listener is stopped only when no handler of either kind remains.
					// listener_ is zeroed so Dispose does not stop it twice.
					if (onEvent_ == null && browserEvent_ == null) {
						internal_StopEvents(browser_,listener_);
						listener_ = IntPtr.Zero;				
					}
				}
			}
		}

		event BrowserEventHandler browserEvent_ = null;

		#pragma warning disable 0067

		/// <summary>
		/// Kept only so the obsolete AddBrowserDelegate path shares the listener and the dispatch
		/// in RaiseEvent.
		/// </summary>
		[Obsolete]
		private event BrowserDelegate onEvent_ = null;

		#pragma warning restore 0067

		#region Dispose
		/// <summary>
		/// Finalizer is called if class is not disposed.
		/// </summary>
		~Browser()
		{
			// With disposing false, only the native listener and browser are released.
			Dispose(false);
		}

		/// <summary>
		/// Standard dispose method that is normally called by an manager.
		/// </summary>
		public void Dispose()
		{
			// Clean up managed ressources
			Dispose(true);

			// Take this object off the finalization queue
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the cached nodes, the event listener and the unmanaged browser.
		/// </summary>
		/// <param name="disposing">
		/// TRUE if disposed is called by our code, FALSE if disposed was called by the runtime.
		/// </param>
		private void Dispose(bool disposing)
		{
			// Man kann nur so oft Dispose oder Finalize aufrufen, wie das Bit gesetzt wurde
			if(browser_ != IntPtr.Zero) {
				// The order matters. Nodes go first, then the listener is stopped while browser_
				// is still valid, then the native browser is released on both paths. Zeroing
				// browser_ last makes a second Dispose a no-op.
				if (disposing) { 
					// give listeners a chance to pick up a final notification
					RaiseEvent(BrowserEventArgs.SHUTDOWN);

					// Clear resources (managed)
					if(nodeCache_ != null) {
						// Every cached InternalNode is disposed whatever its reference count, so
						// wrappers still held elsewhere point to disposed nodes.
						foreach(DictionaryEntry entry in nodeCache_) {
							((IDisposable)entry.Value).Dispose();
						}
						nodeCache_.Clear();
						nodeCache_ = null;
					}
					name_ = null;
					version_ = null;
					browserEvent_ = null;
#pragma warning disable 0618
					onEvent_ = null;
#pragma warning restore 0618
				}
				if(listener_ != IntPtr.Zero) {
					internal_StopEvents(browser_,listener_);
					listener_ = IntPtr.Zero;
				}
				// Dropped only after StopEvents, so native code cannot call a collected
				// delegate.
				raiseEventDelegate_ = null;

				/// Call dispose on browser
				internal_Dispose(browser_);

				// Set bit: do not try twice to dispose an already disposed object
				browser_ = IntPtr.Zero;
			}
		}
		#endregion Dispose

		/// <summary>
		/// The ReplaceWorld method loads an array of nodes and discards the current scene.
		/// </summary>
		public void ReplaceWorld(
			global::Vrml.EAI.Node[] nodes)
		{
			try{
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				// A null array throws NullReferenceException, which the catch below does not
				// convert.
				int numNodes = nodes.Length;
				IntPtr[] allNodes = new IntPtr[numNodes];
				for(int index = 0; index < numNodes; ++index) {
					if(nodes[index] != null) {
						// A Node of another implementation fails this cast. The catch turns the
						// InvalidCastException into InvalidNodeException.
						InternalNode rNode = ((Local.Node)nodes[index]).internalNode_;

						// Nodes must belong to this browser, because a native pointer from another
						// browser is meaningless here.
						if(rNode == null || rNode.browser_ != this)  {
							throw new InvalidNodeException();
						}

						allNodes[index] = rNode.node_;
						if(allNodes[index] == IntPtr.Zero) {
							throw new InvalidNodeException();
						}
					} else {
						// Null entries keep their slot as a zero pointer. For example, {a, null,
						// b} is sent as 3 pointers {pa, 0, pb}.
						allNodes[index] = IntPtr.Zero;
					}
				}

				internal_ReplaceWorld(browser_,numNodes,allNodes);
			} catch(System.InvalidCastException exception) {
				throw new InvalidNodeException(exception.Message);
			}
		}

		/// <summary>
		/// The LoadURL method loads a VRML world from the list of possible URLs.
		/// </summary>
		public void LoadURL(
			string[] url,
			string[] parameter)
		{
			if(browser_ == IntPtr.Zero) {
				throw new InvalidBrowserException();
			}

			if (url == null) {
				throw new NullReferenceException("url");
			}

			// An empty url array is allowed and sends a count of 0, but any null element is
			// rejected.
			for (int n = 0; n < url.Length; ++n) {
				if(url[n] == null) {
					throw new NullReferenceException("url");
				}
			}

			// A null parameter array is passed as count 0 with a null array.
			if (parameter != null) {
				for (int n = 0; n < parameter.Length; ++n) {
					if(parameter[n] == null) {
						throw new NullReferenceException("parameter");
					}
				}
			}

			/// relais
			internal_LoadURL(browser_,url.Length,url,parameter != null ? parameter.Length : 0, parameter);
		}

		/// <summary>
		/// The CreateVrmlFromString method creates new VRML nodes from the contents of a string.
		/// </summary>
		public global::Vrml.EAI.Node[] CreateVrmlFromString(
			string vrmlString)
		{
			if(browser_ == IntPtr.Zero) {
				throw new InvalidBrowserException();
			}

			if (vrmlString == null) {
				throw new NullReferenceException("vrmlString");

			}

			int numNodes;
			IntPtr childNodes;
			// Only code 3 is treated as failure. Any other code goes on to read numNodes and
			// childNodes.
			switch(internal_CreateVrmlFromString(browser_,vrmlString,out numNodes,out childNodes)) {
				case 3:
					throw new InvalidVrmlException();
			}

			global::Vrml.EAI.Node[] nodes = new global::Vrml.EAI.Node[numNodes];
			for(int index = 0; index < numNodes; ++index) {
				// childNodes is a native array of pointers. Element i sits at i * IntPtr.Size,
				// e.g. index 2 is at offset 16 in a 64-bit process.
				IntPtr node = Marshal.ReadIntPtr(childNodes,IntPtr.Size*index);
				// AcquireNode reuses the cached InternalNode and bumps its count when the pointer
				// was seen before.
				nodes[index] = AcquireNode(node);
			}

			// Only the pointer array is freed, and only after every entry has been read.
			// FreeCoTaskMem requires the native side to allocate it with CoTaskMemAlloc.
			Marshal.FreeCoTaskMem(childNodes);
			return nodes;
		}

		/// <summary>
		/// The CreateVrmlFromURL method creates new VRML nodes from the contents of a file demanded via URL. 
		/// </summary>
		public void CreateVrmlFromURL(
			string[] url,
			global::Vrml.EAI.Node node,
			string eventIn)
		{
			try{
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				if (url == null) {
					throw new NullReferenceException("url");
				}
				for (int n = 0; n < url.Length; ++n) {
					if(url[n] == null) {
						throw new NullReferenceException("url");
					}
				}

				// A null node throws NullReferenceException here, which the catch does not
				// convert.
				InternalNode rNode = ((Local.Node)node).internalNode_;
				if(rNode == null || rNode.browser_ != this) {
					throw new InvalidNodeException();
				}
				IntPtr rNative = rNode.node_;
				if(rNative == IntPtr.Zero) {
					throw new InvalidNodeException();
				}

				// eventIn is checked after the node, so a bad node is reported first when both are
				// wrong.
				if (eventIn == null) {
					throw new NullReferenceException("eventIn");
				}

				// No nodes are returned. The native call delivers its results to eventIn of the
				// given node. Only an invalid eventIn code raises an exception.
				switch(internal_CreateVrmlFromURL(browser_,url.Length,url,rNative,eventIn)) {
					case Local.Field.EAIField.INVALID_EVENT_IN_EXCEPTION:
						throw new global::Vrml.EAI.Field.InvalidEventInException();
				}
			}catch(System.InvalidCastException exception) {
				throw new InvalidNodeException(exception.Message);
			}
		}

		/// <summary>
		/// The GetNode method returns the node with the specified name.
		/// </summary>
		public global::Vrml.EAI.Node GetNode(
			string nodeName)
		{
			if(browser_ == IntPtr.Zero) {
				throw new InvalidBrowserException();
			}

			if (nodeName == null) {
				throw new NullReferenceException("nodeName");
			}

			IntPtr rNode = internal_GetNode(browser_,nodeName);
			// An unknown name yields null instead of an exception.
			if( rNode == IntPtr.Zero ) {
				return null;
			}

			// Each call returns a new Node wrapper, but wrappers for the same pointer share one
			// InternalNode.
			return AcquireNode(rNode);
		}

		/// <summary>
		/// The AddRoute method creates a route between two VRML event variables. 
		/// </summary>
		public void AddRoute(
			global::Vrml.EAI.Node fromNode,
			string eventOut,
			global::Vrml.EAI.Node toNode,
			string eventIn)
		{
			try{
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				InternalNode rFromNode = ((Local.Node)fromNode).internalNode_;
				if(rFromNode == null || rFromNode.browser_ != this) {
					throw new InvalidNodeException();
				}
				IntPtr rFromNative = rFromNode.node_;
				if(rFromNative == IntPtr.Zero) {
					throw new InvalidNodeException();
				}
				if (eventOut == null) {
					throw new NullReferenceException("eventOut");
				}

				InternalNode rToNode = ((Local.Node)toNode).internalNode_;
				if(rToNode == null || rToNode.browser_ != this) {
					throw new InvalidNodeException();
				}
				IntPtr rToNative = rToNode.node_;
				if(rToNative == IntPtr.Zero) {
					throw new InvalidNodeException();
				}
				if (eventIn == null) {
					throw new NullReferenceException("eventIn");
				}

				// Codes other than the two mapped below are treated as success.
				switch( internal_AddRoute(rFromNative,eventOut,rToNative,eventIn) ) {
					case Local.Field.EAIField.INVALID_EVENT_OUT_EXCEPTION:
						throw new global::Vrml.EAI.Field.InvalidEventOutException();
					case Local.Field.EAIField.INVALID_EVENT_IN_EXCEPTION:
						throw new global::Vrml.EAI.Field.InvalidEventInException();
				}
			}catch(System.InvalidCastException exception) {
				throw new InvalidNodeException(exception.Message);
			}
		}

		/// <summary>
		/// The DeleteRoute method deletes a route between two VRML event variables.
		/// </summary>
		public void DeleteRoute(
			global::Vrml.EAI.Node fromNode,
			string eventOut,
			global::Vrml.EAI.Node toNode,
			string eventIn)
		{
			try {
				if(browser_ == IntPtr.Zero) {
					throw new InvalidBrowserException();
				}

				InternalNode rFromNode = ((Local.Node)fromNode).internalNode_;
				if(rFromNode == null || rFromNode.browser_ != this) {
					throw new InvalidNodeException();
				}
				IntPtr rFromNative = rFromNode.node_;
				if(rFromNative == IntPtr.Zero) {
					throw new InvalidNodeException();
				}
				if (eventOut == null) {
					throw new NullReferenceException("eventOut");
				}

				InternalNode rToNode = ((Local.Node)toNode).internalNode_;
				if(rToNode == null || rToNode.browser_ != this) {
					throw new InvalidNodeException();
				}
				IntPtr rToNative = rToNode.node_;
				if(rToNative == IntPtr.Zero) {
					throw new InvalidNodeException();
				}
				if (eventIn == null) {
					throw new NullReferenceException("eventIn");
				}
								
				// Codes other than the two mapped below are treated as success.
				switch( internal_DeleteRoute(rFromNative,eventOut,rToNative,eventIn) ) {
					case Local.Field.EAIField.INVALID_EVENT_OUT_EXCEPTION:
						throw new global::Vrml.EAI.Field.InvalidEventOutException();
					case Local.Field.EAIField.INVALID_EVENT_IN_EXCEPTION:
						throw new global::Vrml.EAI.Field.InvalidEventInException();
				}
			}catch(System.InvalidCastException exception) {
				throw new InvalidNodeException(exception.Message);
			}
		}

		/// <summary>
		/// The BeginUpdate method only checks that the VRML browser is still valid.
		/// </summary>
		public void BeginUpdate()
		{
			// Updates are not batched. This and EndUpdate only check that the browser is still
			// valid.
			if(browser_ == IntPtr.Zero) {
				throw new InvalidBrowserException();
			}
		}

		/// <summary>
		/// The EndUpdate method only checks that the VRML browser is still valid.
		/// </summary>
		public void EndUpdate()
		{
			if(browser_ == IntPtr.Zero) {
				throw new InvalidBrowserException();
			}
		}

		private void RaiseEvent(
			int action) {
#pragma warning disable 0618
			// For the same action, legacy delegates run before BrowserEvent handlers.
			BrowserDelegate onEvent = onEvent_;
			if(onEvent != null) {
				onEvent(new global::Vrml.EAI.Event.BrowserEvent(this,action));
			}
#pragma warning restore 0618
			BrowserEventHandler browserEvent = browserEvent_;
			if(browserEvent != null) {
				browserEvent(this,new global::Vrml.EAI.Event.BrowserEventArgs(action));
			}
		}
		/// <summary>
		/// The AddBrowserDelegate method adds a method to receive VRML Browser Events.
		/// </summary>
		[Obsolete]
		public void AddBrowserDelegate(
			BrowserDelegate browserDelegate)
		{
			if(browser_ == IntPtr.Zero) {
				throw new InvalidBrowserException();
			}

			lock (this) {
				// Same shared-listener rule as the BrowserEvent accessor, under the same lock.
				if (onEvent_ == null && browserEvent_ == null) {
					if(raiseEventDelegate_ == null) {
						raiseEventDelegate_ = new RaiseEventDelegate(RaiseEvent);
					}
					listener_ = internal_StartEvents(browser_,raiseEventDelegate_);
				}
#pragma warning disable 0618
				onEvent_ += browserDelegate;
#pragma warning restore 0618
			}
		}

		/// <summary>
		/// The RemoveBrowserDelegate method removes a callback method that receives VRML Browser Events.
		/// </summary>
		[Obsolete]
		public void RemoveBrowserDelegate(
			BrowserDelegate browserDelegate)
		{
			if(browser_ == IntPtr.Zero) {
				throw new InvalidBrowserException();
			}

			lock (this) {
#pragma warning disable 0618
				onEvent_ -= browserDelegate;
#pragma warning restore 0618
				// The listener is stopped only when both handler lists are empty.
				if (onEvent_ == null && browserEvent_ == null) {
					internal_StopEvents(browser_,listener_);
					listener_ = IntPtr.Zero;				
				}
			}
		}

		/// <summary>
		/// Acquire a reference to the given node. If the node was acquired before then
		/// a reference that shares the same managed part is returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]		// That guarantees that the hash table
															// is not changed between look up and insertion
		public Node AcquireNode(
			IntPtr node)
		{
			if(node == IntPtr.Zero) {
				return null;
			}

			/// if previously a reference to this node was acquired 
			// return a reference that shares the same managed part 
			if (nodeCache_ != null) {
				// The Hashtable indexer yields null for a missing key. IntPtr keys compare by
				// value, so one native node maps to one entry.
				InternalNode rInternalNode = (InternalNode)nodeCache_[node];
				if(rInternalNode != null) {
					// One count per wrapper handed out. ReleaseNode must be called exactly once
					// for each returned Node.
					++rInternalNode.refCounter_;
					return new Node(rInternalNode);
				}
			} else {
				nodeCache_ = new Hashtable();
			}

			// wrap the node into managed code
			InternalNode rNode = new InternalNode(this,node);
			// A fresh entry is made for a pointer not cached, including one whose entry was
			// removed when its count reached zero.
			nodeCache_[node] = rNode;
			return new Node(rNode);
		}

		/// <summary>
		/// Release a node reference.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]		// That guarantees that the hash table
															// is not changed between look up and insertion
		internal void ReleaseNode(
			Node node) {
			// Synchronized locks on this, the same monitor used by the event accessors and
			// AcquireNode. Count changes and cache removal therefore cannot interleave.
			InternalNode iNode = node.internalNode_;
			--iNode.refCounter_;
			// At zero the entry leaves the cache before disposal, so a later AcquireNode for the
			// same pointer builds a new InternalNode.
			if(iNode.refCounter_ == 0) {
				nodeCache_.Remove(iNode.node_);
				iNode.Dispose();
			}
		}
	}
}
