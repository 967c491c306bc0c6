/*
 * Exposes a native SFInt32 output field to .NET. GetValue reads the current integer through a
 * dotNET_link call on the stored field handle, and a native callback delivers change events. The
 * VrmlEvent handlers and the obsolete delegate list share one native listener, which starts with
 * the first subscriber of either kind and stops when both lists are empty. After Dispose zeroes
 * the handle, every public member throws InvalidEventOutException.
 */
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
    sealed internal class EventOutSFInt32 : global::Vrml.EAI.Field.EventOutSFInt32, IDisposable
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
                    // The listener starts only when neither list has a subscriber yet; an obsolete
                    // delegate already registered means the listener is running.
                    if (vrmlEvent_ == null && onEvent_ == null)
                    {
                        if (raiseEventDelegate_ == null)
                        {
                            // The delegate is built once and reused for later restarts of the
                            // listener.
                            raiseEventDelegate_ =
                                    new RaiseEventDelegate(RaiseEvent);
                        }
                        // The listener handle is stored because StopEvents needs it.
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
                    // The handler is removed before the check so that the check sees the updated
                    // list.
                    vrmlEvent_ -= value;
                    // The listener stops only when both lists are empty, not when just this list
                    // empties.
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
        /// A nonzero field handle marks the object as live for every member check.
        /// </summary>
        internal EventOutSFInt32(InternalNode node, IntPtr field)
		{
			node_ = node;
			field_ = field;
		}

        [DllImport("dotNET_link",
                   EntryPoint="dotNet_SFInt32_GetValue",
                   CharSet=CharSet.Unicode,
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern int internal_GetValue(IntPtr field);

        /// <summary>
        /// Registers the callback for the field and returns the listener handle that StopEvents
        /// later takes.
        /// </summary>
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
        /// Holding the delegate in a field keeps it reachable while native code may still call the
        /// function pointer made from it.
        /// </summary>
        private RaiseEventDelegate raiseEventDelegate_;

		private InternalNode node_;
        private IntPtr field_;
        private IntPtr listener_;

        ~EventOutSFInt32()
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
        /// The field_ check makes repeated Dispose calls, or the finalizer running after Dispose,
        /// do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (field_ != IntPtr.Zero)
            {
                // The listener is stopped while field_ is still valid, since StopEvents needs both
                // handles.
                if (listener_ != IntPtr.Zero)
                {
                    internal_StopEvents(field_, listener_);
                    listener_ = IntPtr.Zero;
                }
                raiseEventDelegate_ = null;
                userData_ = null;
                node_ = null;
                field_ = IntPtr.Zero;
                onEvent_ = null;
                vrmlEvent_ = null;
            }
        }

	    /// <summary>
	    /// The value is read from native code on every call and is not cached in this object.
	    /// </summary>
	    public override int GetValue()
        {
            if (field_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.Field.InvalidEventOutException();
            }
            return internal_GetValue(field_);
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
                // The first subscriber of either kind starts the shared listener, in the same way
                // as the VrmlEvent add accessor.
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
                // The listener stops only when this removal leaves no subscriber in either list.
                if (vrmlEvent_ == null && onEvent_ == null)
                {
                    internal_StopEvents(field_, listener_);
                    listener_ = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Invoked by native code. Obsolete delegates receive a VrmlEvent first, then VrmlEvent
        /// handlers receive VrmlEventArgs, and both carry the timestamp and current UserData.
        /// </summary>
        private void RaiseEvent(double timestamp)
        {
            // Local copies mean that a list already checked for null is the one that gets invoked,
            // even if a removal changes the field meanwhile.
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
