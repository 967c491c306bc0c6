/*
 * Exposes a native SFNode output field to .NET. GetValue asks native code for the node handle
 * currently in the field and turns it into a Node through the browser reached from the owning
 * node. Change events come from one native listener shared by the VrmlEvent handlers and the
 * obsolete delegate list; it starts with the first subscriber of either kind and stops when both
 * lists are empty. Instances compare equal and hash alike when they wrap the same native field
 * handle. After Dispose zeroes that handle, every member that checks it throws
 * InvalidEventOutException.
 */
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
    sealed internal class EventOutSFNode : global::Vrml.EAI.Field.EventOutSFNode, IDisposable
    {
        public override event global::Vrml.EAI.Event.VrmlEventHandler VrmlEvent
        {
            add
            {
                if (field_ == IntPtr.Zero)
                {
                    throw new global::Vrml.EAI.Field.InvalidEventOutException();
                }
                lock (this)
                {
                    // The native listener is started only when neither subscriber list has an
                    // entry yet.
                    if (vrmlEvent_ == null && onEvent_ == null)
                    {
                        if (raiseEventDelegate_ == null)
                        {
                            // The delegate is created once and reused if the listener is later
                            // restarted.
                            raiseEventDelegate_ =
                                    new RaiseEventDelegate(RaiseEvent);
                        }
                        // The listener handle is saved for the later StopEvents call.
                        listener_ = internal_StartEvents(field_, raiseEventDelegate_);
                    }
                    vrmlEvent_ += value;
                }
            }

            remove
            {
                if (field_ == IntPtr.Zero)
                {
                    throw new global::Vrml.EAI.Field.InvalidEventOutException();
                }
                lock (this)
                {
                    // The handler is removed first so the check below sees the updated list.
                    vrmlEvent_ -= value;
                    // The listener stops only when both lists are empty; for example, an obsolete
                    // delegate left behind keeps it running.
                    if (vrmlEvent_ == null && onEvent_ == null)
                    {
                        internal_StopEvents(field_, listener_);
                        listener_ = IntPtr.Zero;
                    }
                }
            }
        }

        private event global::Vrml.EAI.Event.VrmlEventHandler vrmlEvent_;

        public override object UserData
        {
            get
            {
                if (field_ == IntPtr.Zero)
                {
                    throw new global::Vrml.EAI.Field.InvalidEventOutException();
                }
                return userData_;
            }
            set
            {
                if (field_ == IntPtr.Zero)
                {
                    throw new global::Vrml.EAI.Field.InvalidEventOutException();
                }
                userData_ = value;
            }
        }

        /// <summary>
        /// Obsolete subscriber list that shares the native listener with vrmlEvent_.
        /// </summary>
        [Obsolete]
        private event global::Vrml.EAI.Event.VrmlEventDelegate onEvent_;

        private object userData_ = null;

        /// <summary>
        /// The node is kept because GetValue reaches the browser through it. A nonzero field handle
        /// marks the object as live.
        /// </summary>
        internal EventOutSFNode(InternalNode node, IntPtr field)
		{
			node_ = node;
			field_ = field;
		}

        /// <summary>
        /// Returns the native handle of the node currently stored in the field.
        /// </summary>
        [DllImport("dotNET_link",
                   EntryPoint="dotNet_SFNode_GetValue",
                   CharSet=CharSet.Unicode,
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr internal_GetValue(IntPtr field);

        [DllImport("dotNET_link",
                   EntryPoint="dotNet_Field_StartEvents",
                   CharSet=CharSet.Unicode,
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr internal_StartEvents(
                IntPtr field,
                RaiseEventDelegate raiseEventDelegate);

        [DllImport("dotNET_link",
                   EntryPoint="dotNet_Field_StopEvents",
                   CharSet=CharSet.Unicode,
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern void internal_StopEvents(IntPtr field,
                                                       IntPtr listener);

        private delegate void RaiseEventDelegate(double timestamp);
        /// <summary>
        /// Keeping the delegate in a field keeps it reachable while native code holds the function
        /// pointer marshaled from it.
        /// </summary>
        private RaiseEventDelegate raiseEventDelegate_;

		private InternalNode node_;
        private IntPtr field_;
        private IntPtr listener_;

        ~EventOutSFNode()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The field_ check makes Dispose run its cleanup only once, whether it is reached from
        /// Dispose or from the finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (field_ != IntPtr.Zero)
            {
                // The listener is stopped before field_ is zeroed because StopEvents needs the
                // field handle.
                if (listener_ != IntPtr.Zero)
                {
                    internal_StopEvents(field_, listener_);
                    listener_ = IntPtr.Zero;
                }
                raiseEventDelegate_ = null;
                userData_ = null;
                // Clearing node_ drops the reference to the owner, and GetValue becomes
                // unreachable because the zeroed field_ makes it throw first.
                node_ = null;
                field_ = IntPtr.Zero;
                onEvent_ = null;
                vrmlEvent_ = null;
            }
        }

		public override global::Vrml.EAI.Node GetValue()
        {
            if (field_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.Field.InvalidEventOutException();
            }
            // The native node handle is passed to AcquireNode on node_.browser_, which produces
            // the Node object that is returned.
            return node_.browser_.AcquireNode(internal_GetValue(field_));
        }

        [Obsolete]
        public override void AddVrmlEventDelegate(global::Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate)
        {
            if (field_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.Field.InvalidEventOutException();
            }
            lock (this)
            {
                // Either kind of subscriber can start the shared listener, in the same way as the
                // VrmlEvent add accessor.
                if (vrmlEvent_ == null && onEvent_ == null)
                {
                    if (raiseEventDelegate_ == null)
                    {
                        raiseEventDelegate_ =
                                new RaiseEventDelegate(RaiseEvent);
                    }
                    listener_ = internal_StartEvents(field_, raiseEventDelegate_);
                }
                onEvent_ += vrmlEventDelegate;
            }
        }

        [Obsolete]
        public override void RemoveVrmlEventDelegate(global::Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate)
        {
            if (field_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.Field.InvalidEventOutException();
            }
            lock (this)
            {
                onEvent_ -= vrmlEventDelegate;
                // The listener stops only when this removal leaves both lists empty.
                if (vrmlEvent_ == null && onEvent_ == null)
                {
                    internal_StopEvents(field_, listener_);
                    listener_ = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Two wrappers are equal when they hold the same native field handle, even if they are
        /// different objects.
        /// </summary>
        public override bool Equals(object other) {
            if (!(other is EventOutSFNode)) {
                return false;
            }
            return (this.field_ == ((EventOutSFNode)other).field_);
        }

        /// <summary>
        /// A typed overload with the same rule that also returns false for null.
        /// </summary>
        public bool Equals(EventOutSFNode other) {
            return (other != null && this.field_ == other.field_);
        }

        /// <summary>
        /// The hash comes from the same handle that Equals compares, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode() {
            return field_.GetHashCode();
        }
        
        /// <summary>
        /// Called from native code. Obsolete delegates are notified first, then VrmlEvent handlers,
        /// each with the timestamp and current UserData; each list is copied to a local before its
        /// null check.
        /// </summary>
        private void RaiseEvent(double timestamp)
        {
            global::Vrml.EAI.Event.VrmlEventDelegate onEvent = onEvent_;
            if (onEvent != null)
            {
                onEvent(new global::Vrml.EAI.Event.VrmlEvent(this, timestamp, userData_));
            }
            global::Vrml.EAI.Event.VrmlEventHandler vrmlEvent = vrmlEvent_;
            if (vrmlEvent != null)
            {
                vrmlEvent(this,
                        new global::Vrml.EAI.Event.VrmlEventArgs(timestamp, userData_));
            }
        }
    }
}
