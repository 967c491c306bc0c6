/*
 * Wraps a native two-component float vector event-out field from the dotNET_link library. GetValue
 * fills either a new or a caller-supplied array with two floats through P/Invoke. The VrmlEvent
 * accessors and the obsolete delegate methods lock the instance and keep one native listener
 * running while either subscriber list is non-empty. Native code calls RaiseEvent with a
 * timestamp, which is passed to both lists with UserData. Disposal stops the listener and clears
 * all state, and any later member call throws InvalidEventOutException.
 */
using Vrml.EAI.Event;
using Vrml.EAI.Field;
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
	internal sealed class EventOutSFVec2f : global::Vrml.EAI.Field.EventOutSFVec2f, IDisposable
	{
		/// <summary>
		/// Native code writes the vector's two floats into the supplied array, which is marked Out
		/// so the values return to the caller.
		/// </summary>
		[DllImport ("dotNET_link", 
			EntryPoint = "dotNet_SFVec2f_GetValue", 
			CharSet = CharSet.Unicode, 
			CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_GetValue (IntPtr field, 
			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R4, SizeConst = 2), Out] 
				float[] value);

		// function declarations to control events
		[DllImport ("dotNET_link", 
			EntryPoint = "dotNet_Field_StartEvents", 
			CharSet = CharSet.Unicode, 
			CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr internal_StartEvents (IntPtr field, 
			RaiseEventDelegate raiseEventDelegate);

		/// <summary>
		/// Ends native notifications for the listener handle that StartEvents returned.
		/// </summary>
		[DllImport ("dotNET_link", 
			EntryPoint = "dotNet_Field_StopEvents", 
			CharSet = CharSet.Unicode, 
			CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_StopEvents (IntPtr field, IntPtr listener);

		// native handles
		private InternalNode node_;
		/// <summary>
		/// Native field handle, zero once disposed.
		/// </summary>
		private IntPtr field_;
		/// <summary>
		/// Active listener handle, or zero when nobody is subscribed.
		/// </summary>
		private IntPtr listener_;

		//event listener handling
		private RaiseEventDelegate raiseEventDelegate_ = null; 

		// user data & event handling
		private object userData_ = null;

		// constructor
		internal EventOutSFVec2f (InternalNode node, IntPtr field)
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
					// With both lists empty, this subscriber is the first and a native listener is
					// started; for example, two adds in a row start it once.
					if (vrmlEvent_ == null && onEvent_ == null) // check if we are already listening to event outs
					{
						if (raiseEventDelegate_ == null)
						{
							// Kept in a field so the garbage collector does not reclaim the
							// delegate native code holds.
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

					// Evaluated after removal; only when neither list has subscribers is the
					// native listener stopped and its handle cleared.
					if (vrmlEvent_ == null && onEvent_ == null) // check if we are still listening to event outs
					{
						internal_StopEvents (field_, listener_);
						listener_ = IntPtr.Zero;
					}
				}
			}
		}

		private event VrmlEventHandler vrmlEvent_;

		// user data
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

		~EventOutSFVec2f ()
		{
			Dispose (false);
		}

		public void Dispose ()
		{
			Dispose (true);
			// Prevents the finalizer from repeating cleanup that Dispose has just done.
			GC.SuppressFinalize (this);
		}

		private void Dispose (bool disposing)
		{
			// Skipped when already disposed, so Dispose can be called any number of times.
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

		// methods of Vrml.EAI.Field.EventOutSFVec2f
		public override float[] GetValue ()
		{
			if (field_ == IntPtr.Zero) 
			{
				throw new InvalidEventOutException ();
			}
			// A new two-element array per call, so results are never shared between callers.
			float[] value = new float[2];
			internal_GetValue (field_, value);
			return value;
		}

		public override void GetValue (float[] vec)
		{
			if (field_ == IntPtr.Zero) 
			{
				throw new InvalidEventOutException ();
			}
			// Arrays of two or more elements pass and shorter ones are rejected before native code
			// writes two floats; a null array throws NullReferenceException here.
			if (vec.Length < 2) 
			{
				throw new IndexOutOfRangeException ();
			}
			internal_GetValue (field_, vec);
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
				// Same check as the VrmlEvent add accessor, so both registration styles share a
				// single listener.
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
			// Local copies let an unsubscribe on another thread proceed without making these calls
			// hit null.
			VrmlEventDelegate onEvent = onEvent_;
			if (onEvent != null) 
			{
				// Deprecated delegates receive a VrmlEvent built from this field, the timestamp
				// and UserData, before the VrmlEvent handlers run.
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
