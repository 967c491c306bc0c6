/*
 * Wraps a native time event-out field from the dotNET_link library. GetValue returns the field's
 * double directly from native code, with no buffer or freeing needed. One native listener serves
 * both the VrmlEvent handlers and the obsolete delegate registrations; it starts with the first
 * subscriber and stops when both lists empty, all under a lock on the instance. Equality and
 * hashing follow the wrapped native handle, so two wrappers over the same field compare equal.
 * Dispose or the finalizer stops the listener and zeroes the handle, after which members throw
 * InvalidEventOutException.
 */
using Vrml.EAI.Event;
using Vrml.EAI.Field;
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
	internal sealed class EventOutSFTime : global::Vrml.EAI.Field.EventOutSFTime, IDisposable
	{
		/// <summary>
		/// Returns the field's time value as a double passed back by value.
		/// </summary>
		[DllImport ("dotNET_link", 
			EntryPoint = "dotNet_SFTime_GetValue", 
			CharSet = CharSet.Unicode, 
			CallingConvention = CallingConvention.Cdecl)]
		private static extern double internal_GetValue (IntPtr field);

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
		/// Native field handle; also the sole key for Equals and GetHashCode.
		/// </summary>
		private IntPtr field_;
		/// <summary>
		/// Nonzero only while a native listener is active.
		/// </summary>
		private IntPtr listener_;

		//event listener handling
		private RaiseEventDelegate raiseEventDelegate_ = null; 

		// user data & event handling
		private object userData_ = null;

		// constructor
		internal EventOutSFTime (InternalNode node, IntPtr field)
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
					// No subscriber of either kind yet, so the native listener must be started
					// now; otherwise the existing one is reused.
					if (vrmlEvent_ == null && onEvent_ == null) // check if we are already listening to event outs
					{
						if (raiseEventDelegate_ == null)
						{
							// Cached in a field so the delegate given to native code is not
							// collected while the listener can still call it.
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

					// The listener stops only after the last subscriber of both kinds is gone.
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

		~EventOutSFTime ()
		{
			Dispose (false);
		}

		public void Dispose ()
		{
			Dispose (true);
			// The listener is already stopped, so the finalizer is suppressed.
			GC.SuppressFinalize (this);
		}

		private void Dispose (bool disposing)
		{
			// Zero handle means disposed already; skipping keeps repeat calls harmless.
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

		// methods of Vrml.EAI.Field.EventOutSFTime
		public override double GetValue ()
		{
			if (field_ == IntPtr.Zero) 
			{
				throw new InvalidEventOutException ();
			}
			// Only the disposed check precedes the native call; the value comes back by value.
			return internal_GetValue (field_);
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
				// Shares the first-subscriber test with VrmlEvent so only one listener ever exists
				// per wrapper.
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


		// object overrides
		public override bool Equals (Object other)
		{
			// Any non-EventOutSFTime object, including null, is unequal.
			if (!(other is EventOutSFTime)) 
			{
				return false;
			}

			// Compares native handles, not references, so separate wrappers over one field are
			// equal.
			return field_ == ((EventOutSFTime)other).field_;
		}

		public bool Equals (EventOutSFTime other)
		{
			// Typed overload with the same rule, plus an explicit null check.
			return other != null && field_ == other.field_;
		}

		public override int GetHashCode ()
		{
			// Hash is taken from the handle, matching Equals, so equal wrappers hash alike in
			// dictionaries and sets.
			return field_.GetHashCode ();
		}

		private void RaiseEvent (double timestamp)
		{
			#pragma warning disable 618
			// Local copy guards against the list becoming null between the check and the call.
			VrmlEventDelegate onEvent = onEvent_;
			if (onEvent != null) 
			{
				onEvent (new VrmlEvent (this, timestamp, userData_));
			}
			#pragma warning restore 618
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
