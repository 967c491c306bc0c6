/*
 * Exposes a native SFImage output field to .NET. Reads of width, height, component count and pixel
 * data go straight to dotNET_link calls on the stored field handle, and a native callback relays
 * value changes to subscribers. Two subscriber lists, the VrmlEvent handlers and the obsolete
 * delegate list, share one native listener. It starts when the first subscriber of either kind
 * arrives and stops when both lists are empty. Once Dispose has zeroed the field handle, every
 * public member throws InvalidEventOutException; Dispose also stops any listener still running.
 */
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
    sealed internal class EventOutSFImage : global::Vrml.EAI.Field.EventOutSFImage, IDisposable
    {
        public override event global::Vrml.EAI.Event.VrmlEventHandler VrmlEvent
        {
            add
            {
                // A zero handle means the object has been disposed, so subscribing is refused
                // before any native call is made.
                if (field_ == IntPtr.Zero)
                {
                    throw new global::Vrml.EAI.Field.InvalidEventOutException();
                }
                // The lock makes the emptiness check, the listener start and the list update one
                // step with respect to the other add and remove paths that also lock this object.
                lock (this)
                {
                    // The native listener is started only on the change from no subscribers at all
                    // to one. The check includes onEvent_ because an obsolete subscriber may
                    // already have a listener running.
                    if (vrmlEvent_ == null && onEvent_ == null)
                    {
                        // The callback delegate is created once and reused whenever the listener
                        // is restarted after going idle.
                        if (raiseEventDelegate_ == null)
                        {
                            raiseEventDelegate_ =
                                    new RaiseEventDelegate(RaiseEvent);
                        }
                        // The returned listener handle is kept because StopEvents needs it to end
                        // this subscription.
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
                    // The handler is removed first so that the emptiness check below sees the
                    // updated list.
                    vrmlEvent_ -= value;
                    // The listener is stopped only when neither list has a subscriber left. For
                    // example, with one VrmlEvent handler and one obsolete delegate, removing the
                    // handler leaves the listener running.
                    if (vrmlEvent_ == null && onEvent_ == null)
                    {
                        internal_StopEvents(field_, listener_);
                        listener_ = IntPtr.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Backing list for the public VrmlEvent; both its accessors and RaiseEvent work on this
        /// field directly.
        /// </summary>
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
        /// Subscribers added through AddVrmlEventDelegate. This list counts toward keeping the
        /// shared native listener alive, just like vrmlEvent_.
        /// </summary>
        [Obsolete]
        private event global::Vrml.EAI.Event.VrmlEventDelegate onEvent_;

        private object userData_ = null;

        /// <summary>
        /// Holds the owning node and the native field handle; a nonzero handle is what every member
        /// checks to treat the object as live.
        /// </summary>
        internal EventOutSFImage(InternalNode node, IntPtr field)
		{
			node_ = node;
			field_ = field;
		}

        [DllImport("dotNET_link",
                   EntryPoint="dotNet_SFImage_GetWidth",
                   CharSet=CharSet.Unicode,
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern int internal_GetWidth(IntPtr field);

        [DllImport("dotNET_link",
                   EntryPoint="dotNet_SFImage_GetHeight",
                   CharSet=CharSet.Unicode,
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern int internal_GetHeight(IntPtr field);

        [DllImport("dotNET_link",
                   EntryPoint="dotNet_SFImage_GetComponents",
                   CharSet=CharSet.Unicode,
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern int internal_GetComponents(IntPtr field);

        [DllImport("dotNET_link",
                   EntryPoint="dotNet_SFImage_GetNumPixels",
                   CharSet=CharSet.Unicode,
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern int internal_GetNumPixels(IntPtr field);

        /// <summary>
        /// Writes the pixel values into the caller's array, which must already be at least as long
        /// as GetNumPixels reports.
        /// </summary>
        [DllImport("dotNET_link",
                   EntryPoint="dotNet_SFImage_GetPixels",
                   CharSet=CharSet.Unicode,
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern void internal_GetPixels(IntPtr field,
                                                      [Out] int[] pixels);

        /// <summary>
        /// Registers the callback for this field with the native side and returns a listener handle
        /// for StopEvents.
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
        /// Keeping the delegate in a field keeps it reachable while native code holds the function
        /// pointer marshaled from it.
        /// </summary>
        private RaiseEventDelegate raiseEventDelegate_;

		private InternalNode node_;
        private IntPtr field_;
        private IntPtr listener_;

        /// <summary>
        /// Both the finalizer and Dispose run the same cleanup.
        /// </summary>
        ~EventOutSFImage()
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
        /// Cleanup runs only while field_ is nonzero, so a second Dispose, or the finalizer after
        /// Dispose, does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (field_ != IntPtr.Zero)
            {
                // The listener is stopped before field_ is cleared because StopEvents takes the
                // field handle as well.
                if (listener_ != IntPtr.Zero)
                {
                    internal_StopEvents(field_, listener_);
                    listener_ = IntPtr.Zero;
                }
                raiseEventDelegate_ = null;
                userData_ = null;
                node_ = null;
                // From here on, every public member throws InvalidEventOutException.
                field_ = IntPtr.Zero;
                onEvent_ = null;
                vrmlEvent_ = null;
            }
        }

        public override int GetWidth()
        {
            if (field_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.Field.InvalidEventOutException();
            }
            return internal_GetWidth(field_);
        }

        public override int GetHeight()
        {
            if (field_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.Field.InvalidEventOutException();
            }
            return internal_GetHeight(field_);
        }

        public override int GetComponents()
        {
            if (field_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.Field.InvalidEventOutException();
            }
            return internal_GetComponents(field_);
        }

        public override int[] GetPixels()
        {
            if (field_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.Field.InvalidEventOutException();
            }
            // The array is sized by the count from native code and then filled in place. With a
            // count of 8, an 8-element array is returned.
            int numPixels = internal_GetNumPixels(field_);
            int[] pixels = new int[numPixels];
            internal_GetPixels(field_, pixels);
            return pixels;
        }

        public override void GetPixels(int[] pixels)
        {
            if (field_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.Field.InvalidEventOutException();
            }
            // Only a buffer that is too short is rejected. With a count of 8, a 6-element array
            // throws ArgumentOutOfRangeException and a 10-element array is accepted.
            if (pixels.Length < internal_GetNumPixels(field_))
            {
                throw new ArgumentOutOfRangeException("pixels");
            }
            internal_GetPixels(field_, pixels);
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
                // Same shared-listener start as the VrmlEvent add accessor, so either kind of
                // subscriber can be the first.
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
                // Stops the listener only when this removal leaves both lists empty.
                if (vrmlEvent_ == null && onEvent_ == null)
                {
                    internal_StopEvents(field_, listener_);
                    listener_ = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Called from native code through raiseEventDelegate_. It notifies obsolete delegates
        /// first, then VrmlEvent handlers, and each receives the current UserData and the
        /// timestamp.
        /// </summary>
        private void RaiseEvent(double timestamp)
        {
            // Copying each list to a local lets a concurrent removal change the field without
            // changing the list that has already been checked and is about to be invoked.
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
