/*
 * Wraps a native string event-out field from the dotNET_link library. GetValue asks native code
 * for a UTF-16 string pointer, copies it into a managed string and hands the pointer back to
 * dotNet_Free. Subscriptions through VrmlEvent and through the obsolete delegate methods share one
 * native listener, started on the first subscriber and stopped after the last, with the instance
 * as lock. RaiseEvent is the callback native code invokes; it forwards each timestamp to both
 * subscriber lists. Disposal stops any listener and zeroes field_, after which members throw
 * InvalidEventOutException.
 */
using Vrml.EAI.Event;
using Vrml.EAI.Field;
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
	internal sealed class EventOutSFString : global::Vrml.EAI.Field.EventOutSFString, IDisposable
	{
		/// <summary>
		/// Returns a pointer to native UTF-16 text that the caller must release with internal_Free
		/// once it has copied the characters.
		/// </summary>
		[DllImport ("dotNET_link", 
			EntryPoint = "dotNet_SFString_GetValue", 
			CharSet = CharSet.Unicode, 
			CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr internal_GetValue (IntPtr field);

		/// <summary>
		/// Releases memory the native library allocated; here it is used only on the pointer
		/// GetValue receives.
		/// </summary>
		[DllImport ("dotNET_link", 
			EntryPoint = "dotNet_Free", 
			CharSet = CharSet.Unicode, 
			CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_Free (IntPtr pointer);

		// function declarations to control events
		[DllImport ("dotNET_link", 
			EntryPoint = "dotNet_Field_StartEvents", 
			CharSet = CharSet.Unicode, 
			CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr internal_StartEvents (IntPtr field, 
			RaiseEventDelegate raiseEventDelegate);

		[DllImport ("dotNET_link", 
			EntryPoint = "dotNet_Field_StopEvents", 
			CharSet = CharSet.Unicode, 
			CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_StopEvents (IntPtr field, IntPtr listener);

		// native handles
		private InternalNode node_;
		/// <summary>
		/// Native field handle; zero means disposed and makes every public member throw.
		/// </summary>
		private IntPtr field_;
		/// <summary>
		/// Listener handle from StartEvents, kept so the same listener can be stopped later.
		/// </summary>
		private IntPtr listener_;

		//event listener handling
		private RaiseEventDelegate raiseEventDelegate_ = null; 

		// user data & event handling
		private object userData_ = null;

		// constructor
		internal EventOutSFString (InternalNode node, IntPtr field)
		{
			node_ = node;
			field_ = field;
		}

		public override event VrmlEventHandler VrmlEvent
		{
			add 
			{
				if (field_ == IntPtr.Zero) 
				{
					throw new InvalidEventOutException ();
				}

				lock (this) 
				{
					// Start the native listener only for the first subscriber across both lists;
					// later subscribers just join the existing one.
					if (vrmlEvent_ == null && onEvent_ == null) // check if we are already listening to event outs
					{
						if (raiseEventDelegate_ == null)
						{
							// Stored so the callback delegate stays alive as long as native code
							// may invoke it.
							raiseEventDelegate_ = RaiseEvent;
						}
						listener_ = internal_StartEvents (field_, raiseEventDelegate_);
					}

					vrmlEvent_ += value; 
				}
			}

			remove 
			{
				if (field_ == IntPtr.Zero) 
				{
					throw new InvalidEventOutException ();
				}

				lock (this) 
				{
					vrmlEvent_ -= value; 

					// Stop only once both lists are empty, so removing a VrmlEvent handler leaves
					// deprecated delegates still notified.
					if (vrmlEvent_ == null && onEvent_ == null) // check if we are still listening to event outs
					{
						internal_StopEvents (field_, listener_);
						listener_ = IntPtr.Zero;
					}
				}
			}
		}

		private event VrmlEventHandler vrmlEvent_;

		public override object UserData
		{
			get
			{
				if (field_ == IntPtr.Zero) 
				{
					throw new InvalidEventOutException ();
				}
				return userData_;
			}
			set
			{
				if (field_ == IntPtr.Zero) 
				{
					throw new InvalidEventOutException ();
				}
				userData_ = value;
			}
		}

		// deprecated event registration
		#pragma warning disable 618 

		[Obsolete]
		private event VrmlEventDelegate onEvent_;

		~EventOutSFString ()
		{
			Dispose (false);
		}

		public void Dispose ()
		{
			Dispose (true);
			// Dispose already released the listener, so finalization is skipped.
			GC.SuppressFinalize (this);
		}

		private void Dispose (bool disposing)
		{
			// Guard makes Dispose idempotent: after the first run field_ is zero and nothing is
			// stopped twice.
			if (field_ != IntPtr.Zero)
			{
				if (listener_ != IntPtr.Zero)
				{
					internal_StopEvents (field_, listener_);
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

		// methods of Vrml.EAI.Field.EventOutSFString
		public override string GetValue ()
		{
			if (field_ == IntPtr.Zero) 
			{
				throw new InvalidEventOutException ();
			}
			IntPtr ptr = internal_GetValue (field_);
			// PtrToStringUni reads up to the first null character into a new managed string; this
			// copy must come before internal_Free, because the pointer is invalid after release.
			string value = Marshal.PtrToStringUni (ptr);
			internal_Free (ptr);
			return value;
		}

		[Obsolete]
		public override void AddVrmlEventDelegate (VrmlEventDelegate vrmlEventDelegate)
		{
			if (field_ == IntPtr.Zero) 
			{
				throw new InvalidEventOutException ();
			}

			lock (this) 
			{
				// Same first-subscriber check as the VrmlEvent add accessor, so the two
				// registration styles never start a second listener.
				if (vrmlEvent_ == null && onEvent_ == null) // check if we are already listening to event outs
				{
					if (raiseEventDelegate_ == null)
					{
						raiseEventDelegate_ = RaiseEvent;
					}
					listener_ = internal_StartEvents (field_, raiseEventDelegate_);
				}

				onEvent_ += vrmlEventDelegate; 
			}
		}

		[Obsolete]
		public override void RemoveVrmlEventDelegate (VrmlEventDelegate vrmlEventDelegate)
		{
			if (field_ == IntPtr.Zero) 
			{
				throw new InvalidEventOutException ();
			}

			lock (this) 
			{
				onEvent_ -= vrmlEventDelegate; 

				if (vrmlEvent_ == null && onEvent_ == null) // check if we are still listening to event outs
				{
					internal_StopEvents (field_, listener_);
					listener_ = IntPtr.Zero;
				}
			}
		}

		#pragma warning restore 618 // end of obsolete code

		private void RaiseEvent (double timestamp)
		{
			#pragma warning disable 618
			// Snapshot of the deprecated list so a concurrent removal cannot null it between the
			// check and the call.
			VrmlEventDelegate onEvent = onEvent_;
			if (onEvent != null) 
			{
				onEvent (new VrmlEvent (this, timestamp, userData_));
			}
			#pragma warning restore 618
			// Handlers run after the deprecated delegates and get VrmlEventArgs instead of a
			// VrmlEvent object.
			VrmlEventHandler vrmlEvent = vrmlEvent_;
			if (vrmlEvent != null) 
			{
				vrmlEvent (this, new global::Vrml.EAI.Event.VrmlEventArgs (timestamp, userData_));
			}
		}

		// invoke methods from native code
		private delegate void RaiseEventDelegate (double timestamp);
	}
}
