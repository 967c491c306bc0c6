/*
 * Wraps a native multi-node output field handle so managed code can read its list of nodes and
 * subscribe to its change events. Reads go through the dotNET_link native library, which returns
 * raw node pointers; the owning node's browser turns these into managed Node objects through
 * AcquireNode. Subscribers are kept in two delegate lists: the event handlers and the obsolete
 * Java-style delegates. One native listener starts when the first subscriber of either kind
 * arrives and stops once both lists are empty, and while it runs, native code calls RaiseEvent
 * with a timestamp. Dispose stops the listener and zeroes the field handle, after which the public
 * members throw InvalidEventOutException.
 */
using System;
using System.Runtime.InteropServices;

using Vrml.EAI;
using Vrml.EAI.Event;

namespace InstantReality.Vrml.EAI.Local.Field
{
    internal sealed class EventOutMFNode : global::Vrml.EAI.Field.EventOutMFNode, IDisposable
    {
        #region Internal Structors

        /// <summary>
        /// The handle is stored as given. A zero handle makes the instance act as if it were
        /// already disposed.
        /// </summary>
        internal EventOutMFNode( InternalNode node, IntPtr field )
        {
            this.node_   = node;
            this.field_  = field;
        }
        #endregion

        #region Public Members

        public override int Size
        {
            get
            {
                // Dispose sets the handle to zero, and the same check opens every public member
                // except Dispose.
                if( this.field_ == IntPtr.Zero )
                    throw new global::Vrml.EAI.Field.InvalidEventOutException( );

                // The size is asked from the native field on each read rather than cached, so it
                // follows the field's current value.
                return internal_GetSize( this.field_ );
            }
        }

        public override event VrmlEventHandler VrmlEvent
        {
            add
            {
                if( this.field_ == IntPtr.Zero )
                    throw new global::Vrml.EAI.Field.InvalidEventOutException( );

                // The lock makes the empty-subscriber check and the start of the listener one
                // step, so two threads adding their first handlers cannot both start a listener.
                lock( this )
                {
                    // Both lists are checked because the obsolete delegates share this native
                    // listener. If either list is non-empty, the listener is already running.
                    if( this.vrmlEventHandlers_ == null && this.onEventDelegates_ == null )
                    {
                        // first to register event handler

                        if( this.raiseEventDelegate_ == null )
                            this.raiseEventDelegate_ = new RaiseEventDelegate( this.RaiseEvent );

                        // The callback is held in a field so it stays reachable while native code
                        // can call it. The returned listener handle is needed later by StopEvents.
                        this.listener_ = internal_StartEvents( this.field_, this.raiseEventDelegate_ );
                    }

                    // Adding the same handler twice puts it in the list twice, so it runs twice
                    // per event and must be removed twice.
                    this.vrmlEvent_ += value;
                }
            }

            remove
            {
                if( this.field_ == IntPtr.Zero )
                    throw new global::Vrml.EAI.Field.InvalidEventOutException( );

                lock( this )
                {
                    // Delegate.Remove drops the last matching entry and yields null once nothing
                    // remains, which the check below relies on.
                    this.vrmlEvent_ -= value;

                    if( this.vrmlEventHandlers_ == null && this.onEventDelegates_ == null )
                    {
                        // no more registered event handlers

                        internal_StopEvents( this.field_, this.listener_ );
                        this.listener_ = IntPtr.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// This private event updates vrmlEventHandlers_ without a lock, so RaiseEvent can read the
        /// list on the native callback thread while handlers are added or removed.
        /// </summary>
        event VrmlEventHandler vrmlEvent_
        {
            add
            {
                VrmlEventHandler current = this.vrmlEventHandlers_;
                VrmlEventHandler previous;

                do
                {
                    previous = current;
                    // CompareExchange stores the combined list only if the field still holds the
                    // value read, and it returns what it found. If another thread changed the
                    // field in between, the loop retries with that newer list.
                    current = System.Threading.Interlocked.CompareExchange( ref this.vrmlEventHandlers_, (VrmlEventHandler) Delegate.Combine( previous, value ), current );
                }
                while( current != previous );
            }
            remove
            {
                VrmlEventHandler current = this.vrmlEventHandlers_;
                VrmlEventHandler previous;

                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange( ref this.vrmlEventHandlers_, (VrmlEventHandler) Delegate.Remove( previous, value ), current );
                }
                while( current != previous );
            }
        }

        /// <summary>
        /// The stored object is handed to every event raised, both in the VrmlEvent object and in
        /// VrmlEventArgs.
        /// </summary>
        public override object UserData
        {
            get
            {
                if( this.field_ == IntPtr.Zero )
                    throw new global::Vrml.EAI.Field.InvalidEventOutException( );

                return this.userData_;
            }
            set
            {
                if( this.field_ == IntPtr.Zero )
                    throw new global::Vrml.EAI.Field.InvalidEventOutException( );

                this.userData_ = value;
            }
        }

        #endregion
        #region Old Java-style vrmlEvents - obsolete

        /// <summary>
        /// This uses the same retry-until-unchanged update as vrmlEvent_, applied to the list of
        /// obsolete delegates.
        /// </summary>
        [Obsolete]
        event VrmlEventDelegate onEvent_
        {
            add
            {
                VrmlEventDelegate current = this.onEventDelegates_;
                VrmlEventDelegate previous;

                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.onEventDelegates_, (VrmlEventDelegate) Delegate.Combine( previous, value ), current );
                }
                while( current != previous );
            }
            remove
            {
                VrmlEventDelegate current = this.onEventDelegates_;
                VrmlEventDelegate previous;

                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.onEventDelegates_, (VrmlEventDelegate) Delegate.Remove( previous, value ), current );
                }
                while( current != previous );
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Finalizes an instance of the EventOut class.
        /// </summary>
        ~EventOutMFNode()
        {
            // Dispose(false) still stops the native listener, so an instance that is never
            // disposed does not leave its callback registered.
            this.Dispose( false );
        }

        /// <summary>
        /// Disposes this event.
        /// </summary>
        public void Dispose( )
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        void Dispose( bool disposing )
        {
            // A zero field marks an already disposed instance, so repeated calls do nothing.
            if( this.field_ != IntPtr.Zero )
            {
                if( this.listener_ != IntPtr.Zero )
                {
                    // The listener must be stopped before field_ is cleared, because StopEvents
                    // needs the field handle.
                    internal_StopEvents( this.field_, this.listener_ );
                    this.listener_ = IntPtr.Zero;
                }

                // The callback is released only after the listener has stopped, so native code no
                // longer holds it.
                this.raiseEventDelegate_ = null;
                this.userData_           = null;

                this.node_               =  null;
                this.field_              =  IntPtr.Zero;

                this.onEventDelegates_   = null;
                this.vrmlEventHandlers_  = null;
            }
        }

        #endregion
        #region Get/Value (average) implementations

        public override Node[] GetValue( )
        {
            if( this.field_ == IntPtr.Zero )
                throw new global::Vrml.EAI.Field.InvalidEventOutException( );

            int count;
            IntPtr nodePointers;

            // Native code fills in the node count and the address of a native array holding that
            // many node pointers. This array must be released with internal_Free after reading.
            internal_GetValue( this.field_, out count, out nodePointers );

            Node[] nodes = new Node[ count ];

            for( int i = 0; i < count; ++i )
            {
                // Each entry is pointer-sized, so entry i is at byte IntPtr.Size * i. In a 64-bit
                // process, entry 2 is at offset 16.
                IntPtr ptr = Marshal.ReadIntPtr( nodePointers, IntPtr.Size * i );
                nodes[ i ]   = this.node_.browser_.AcquireNode( ptr );
            }

            internal_Free( nodePointers );

            return nodes;
        }

        /// <summary>
        /// Fills the caller's array instead of allocating one, so result needs at least count
        /// entries. The finally block frees the native array even if a write or AcquireNode throws.
        /// </summary>
        public override void GetValue( global::Vrml.EAI.Node[] result )
        {
            if( this.field_ == IntPtr.Zero )
                throw new global::Vrml.EAI.Field.InvalidEventOutException( );

            int count;
            IntPtr nodePointers;

            internal_GetValue( this.field_, out count, out nodePointers );

            try
            {
                for( int i = 0; i < count; ++i )
                {
                    IntPtr    ptr = Marshal.ReadIntPtr( nodePointers, IntPtr.Size * i );
                    result[ i ]   = this.node_.browser_.AcquireNode( ptr );
                }
            }
            finally
            {
                internal_Free( nodePointers );
            }
        }

        public override Node Get1Value(int index)
        {
            if( this.field_ == IntPtr.Zero )
                throw new global::Vrml.EAI.Field.InvalidEventOutException( );

            // The index is checked against the current native size before the native call, so a
            // bad index fails here with ArgumentOutOfRangeException.
            int size = internal_GetSize( this.field_ );
            if( index < 0 || index >= size )
                throw new ArgumentOutOfRangeException( "index" );

            return this.node_.browser_.AcquireNode( internal_Get1Value( this.field_, index ) );
        }

        /// <summary>
        /// This obsolete registration follows the same start-on-first-subscriber rule as the
        /// VrmlEvent add accessor, but it adds to the Java-style delegate list.
        /// </summary>
        [Obsolete]
        public override void AddVrmlEventDelegate(VrmlEventDelegate vrmlEventDelegate)
        {
            if( this.field_ == IntPtr.Zero )
                throw new global::Vrml.EAI.Field.InvalidEventOutException( );

            lock( this )
            {
                if( this.vrmlEventHandlers_ == null && this.onEventDelegates_ == null )
                {
                    // first to register event handler

                    if( this.raiseEventDelegate_ == null )
                        this.raiseEventDelegate_ = new RaiseEventDelegate( this.RaiseEvent );

                    this.listener_ = internal_StartEvents( this.field_, this.raiseEventDelegate_ );
                }

                this.onEvent_ += vrmlEventDelegate;
            }
        }

        [Obsolete]
        public override void RemoveVrmlEventDelegate(VrmlEventDelegate vrmlEventDelegate)
        {
            if( this.field_ == IntPtr.Zero )
                throw new global::Vrml.EAI.Field.InvalidEventOutException( );

            lock( this )
            {
                this.onEvent_ -= vrmlEventDelegate;

                // The listener stops only when the event handler list is empty too.
                if( this.vrmlEventHandlers_ == null && this.onEventDelegates_ == null )
                {
                    // no more registered event handlers

                    internal_StopEvents( this.field_, this.listener_ );
                    this.listener_ = IntPtr.Zero;
                }
            }
        }
        #endregion
        #region Local Members

        /// <summary>
        /// Native code calls this through raiseEventDelegate_ with the event timestamp. Each list
        /// is copied to a local first, so a concurrent removal between the null check and the call
        /// cannot make it null. Obsolete delegates run before event handlers.
        /// </summary>
        void RaiseEvent( double timestamp )
        {
            VrmlEventDelegate onEventDelegates = this.onEventDelegates_;
            if( onEventDelegates != null )
                onEventDelegates( new global::Vrml.EAI.Event.VrmlEvent( this, timestamp, this.userData_ ) );

            VrmlEventHandler vrmlEventHandlers = this.vrmlEventHandlers_;
            if( vrmlEventHandlers != null )
                vrmlEventHandlers( this, new VrmlEventArgs( timestamp, this.userData_ ) );
        }
        #endregion

        #region Members

        object              userData_         = null;
        VrmlEventHandler    vrmlEventHandlers_ = null;
        /// <summary>
        /// Keeps the delegate passed to StartEvents reachable for as long as the listener may call
        /// it.
        /// </summary>
        RaiseEventDelegate  raiseEventDelegate_;
        InternalNode        node_;
        /// <summary>
        /// Native field handle; it is zero after Dispose.
        /// </summary>
        IntPtr field_;
        /// <summary>
        /// The handle returned by StartEvents; it is zero while no listener is running.
        /// </summary>
        IntPtr listener_;
        VrmlEventDelegate   onEventDelegates_ = null;

        #endregion
        #region Internal Delegates

        private delegate void RaiseEventDelegate( double timestamp );

        #endregion

        #region DLLImports

        [DllImport("dotNET_link", EntryPoint = "dotNet_MField_GetSize",   CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        static extern int internal_GetSize(IntPtr field);

        /// <summary>
        /// Returns the node count and a native pointer array, which the caller must free with
        /// internal_Free.
        /// </summary>
        [DllImport("dotNET_link", EntryPoint = "dotNet_MFNode_GetValue",  CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        static extern void internal_GetValue( IntPtr field, out int numNodes, out IntPtr nodes );

        [DllImport("dotNET_link", EntryPoint = "dotNet_Free",  CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        static extern void internal_Free( IntPtr pointer );

        /// <summary>
        /// Returns one raw node pointer, which AcquireNode maps to a managed node.
        /// </summary>
        [DllImport("dotNET_link", EntryPoint = "dotNet_MFNode_Get1Value", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        static extern IntPtr internal_Get1Value( IntPtr field, int index );

        /// <summary>
        /// Registers the callback for the field and returns the listener handle that StopEvents
        /// expects.
        /// </summary>
        [DllImport( "dotNET_link", EntryPoint = "dotNet_Field_StartEvents", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        static extern IntPtr internal_StartEvents( IntPtr field, RaiseEventDelegate raiseEventDelegate );

        [DllImport( "dotNET_link", EntryPoint = "dotNet_Field_StopEvents", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        static extern void internal_StopEvents( IntPtr field, IntPtr listener );

        #endregion
    }
}
