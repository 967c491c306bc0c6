using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
	/////////////////////////////////////////////////////////////////////////
	//	[interface] MFFloat
	/////////////////////////////////////////////////////////////////////////
	internal sealed class EventOutMFFloat : global::Vrml.EAI.Field.EventOutMFFloat, IDisposable
	{
		#region delegate definitions 

		/// <summary>
		/// Signature of the callback handed to the native engine. Only the timestamp crosses over;
		/// RaiseEvent adds the sender and UserData.
		/// </summary>
		private delegate void RaiseEventDelegate(double timestamp);

		#endregion

		#region constructor/destructor

		/// <summary>
		/// The wrapper keeps the field handle it is given. A zero handle marks it as disposed, and
		/// members then throw InvalidEventOutException.
		/// </summary>
		internal EventOutMFFloat(InternalNode node, IntPtr field)
		{
			node_ = node;
			field_ = field;
		}

		/// <summary>
		/// Runs only when Dispose was never called, so a native listener still registered for this
		/// object is stopped.
		/// </summary>
		~EventOutMFFloat()
		{
			Dispose(false);
		}

		#endregion constructor

		#region public functions

        //-----------------------------------------------------------------------
        // Get number of data
        [DllImport("dotNET_link", EntryPoint = "dotNet_MField_GetSize",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode,
             CallingConvention = CallingConvention.Cdecl)]
        static private extern int internal_GetSize(IntPtr field);

        /// <summary>
        /// Returns a pointer to the packed floats and, through numValues, how many floats there
        /// are.
        /// </summary>
        [DllImport("dotNET_link", EntryPoint = "dotNet_MFFloat_GetValue",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode,
             CallingConvention = CallingConvention.Cdecl)]
        static private extern IntPtr internal_GetValue(IntPtr field, out int numValues);

        [DllImport("dotNET_link", EntryPoint = "dotNet_MFFloat_Get1Value",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode,
             CallingConvention = CallingConvention.Cdecl)]
        static private extern float internal_Get1Value(IntPtr field, int index);


        //-----------------------------------------------------------------------
        // Realize EventsProcessed
        [DllImport("dotNET_link", EntryPoint = "dotNet_Field_StartEvents",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode,
             CallingConvention = CallingConvention.Cdecl)]
        static private extern IntPtr internal_StartEvents(IntPtr field, RaiseEventDelegate raiseEventDelegate);

        [DllImport("dotNET_link", EntryPoint = "dotNet_Field_StopEvents",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode,
             CallingConvention = CallingConvention.Cdecl)]
        static private extern void internal_StopEvents(IntPtr field, IntPtr listener);

        /// <summary>
		/// Number of elements of type float in Vrml.Field.MFFloat.
		/// </summary>
		/// <returns>the number of floats that are present in the Vrml.Field.MFFloat</returns>
		/// <exception cref="Vrml.EAI.Field.InvalidEventOutException">If the Vrml.EAI.Field.EventOutMFFloat isnt valid</exception>
		public override int Size
		{
			get
			{
				if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();

                return internal_GetSize(field_);
			}
		}

		public override event global::Vrml.EAI.Event.VrmlEventHandler VrmlEvent
		{
			add
			{
                if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();

				lock(this)
				{
					// VrmlEvent handlers and obsolete delegates share one native listener, so it
					// starts only for the first subscriber of either kind.
					if(vrmlEvent_ == null && onEvent_ == null) 
					{
						// The delegate is kept in a field so the garbage collector cannot reclaim
						// it while native code holds the callback.
						if (raiseEventDelegate_ == null) raiseEventDelegate_ = new RaiseEventDelegate(this.RaiseEvent);
						listener_  = internal_StartEvents(field_, raiseEventDelegate_);
					}
					vrmlEvent_ += value;
				}
			}

			remove
			{
                if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();

                lock (this)
				{
					vrmlEvent_ -= value;
					// The listener is stopped only when both subscriber lists are empty.
					if (vrmlEvent_ == null && onEvent_ == null) 
					{
						internal_StopEvents(field_, listener_);
						listener_  = IntPtr.Zero;
					}
				}
			}
		}

		private event global::Vrml.EAI.Event.VrmlEventHandler vrmlEvent_;

		public override object UserData 
		{
			set 
			{
				if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();
				userData_ = value;
			}

			get 
			{
				if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();
				return userData_;
			}
		}

		[Obsolete]
		private event global::Vrml.EAI.Event.VrmlEventDelegate onEvent_;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The zero check makes a second call do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (field_ != IntPtr.Zero)
			{
                // The field handle is still needed to stop the listener, so this runs before
                // field_ is cleared.
                if (listener_ != IntPtr.Zero)
                {
                    internal_StopEvents(field_, listener_);
                    listener_  = IntPtr.Zero;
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
		/// A floating point number. Values in a Vrml.Field.MFFloat[] are floating point numbers in single precision (32bits) IEEE 754 format.
		/// </summary>
		/// <returns>a array of float that containts the values present in the field</returns>
		/// <exception cref="Vrml.EAI.Field.InvalidEventOutException">If the Vrml.EAI.Field.EventOutMFFloat isnt valid</exception>
		public override float[] GetValue()
		{
			if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();

            int numValues;
            IntPtr pointer = internal_GetValue(field_, out numValues);
            float[] retVal = new float[numValues];
            // When the field is empty, an empty array is returned and the native pointer is never
            // read.
            if (numValues>0)
                Marshal.Copy(pointer, retVal, 0, numValues);

			return retVal;
		}

		/// <summary>
		/// A floating point number. Values in a Vrml.Field.MFFloat[] are floating point numbers in single precision (32bits) IEEE 754 format.
		/// </summary>
		/// <param name="vec">a array of float that will receive the elements of Vrml.Field.MFFloat</param>
		/// <exception cref="Vrml.EAI.Field.InvalidEventOutException">If the Vrml.EAI.Field.EventOutMFFloat isnt valid</exception>
		/// <exception cref="System.IndexOutOfRangeException">If the array vec haven't the appropriate size </exception>
		public override void GetValue(float[] vec)
		{
			if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();

            int numValues;
            IntPtr pointer = internal_GetValue(field_, out numValues);
 
            // vec must hold at least numValues floats; for a field of 5 values, vec[0] through
            // vec[4] are written.
            if (numValues>0)
                Marshal.Copy(pointer, vec, 0, numValues);
		}


		/// <summary>
		/// A floating point number. Values in a Vrml.Field.MFFloat[] are floating point numbers in single precision (32bits) IEEE 754 format.
        /// </summary>
		/// <param name="index">the position in the array where the value should be read</param>
		/// <returns>a float with the value present in the index position in the Vrml.Field.MFFloat</returns>
		/// <exception cref="Vrml.EAI.Field.InvalidEventOutException">If the Vrml.EAI.Field.EventOutMFFloat isnt valid</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">If the index is out of bounds</exception>
		public override float Get1Value( int index)
		{
			if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();
			// The upper bound is read from the native field on every call.
			if (index < 0 || index >= internal_GetSize(field_)) throw new ArgumentOutOfRangeException("index");

            return internal_Get1Value(field_, index);
		}

		/// <summary>
		/// Add a VrmlEventDelegate to receive events of Vrml.EAI.Field.EventOutMFFloat
		/// </summary>
		/// <param name="vrmlEventDelegate"> a delegate that inherit from Vrml.EAI.VrmlEventDelegate that will be triggered when a event occur.</param>
		///	<remarks>Vrml.EAI.Event.VrmlEventDelegate is outdated. <see cref="Vrml.EAI.Event.VrmlEventHandler">Use the VrmlEvent event instead.</see></remarks>
		[Obsolete]
		public override void AddVrmlEventDelegate(global::Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate)
		{
			if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();

			lock(this)
			{
				if(vrmlEvent_ == null && onEvent_ == null) 
				{
					if (raiseEventDelegate_ == null) raiseEventDelegate_ = new RaiseEventDelegate(this.RaiseEvent);
					listener_  = internal_StartEvents(field_, raiseEventDelegate_);
				}
				onEvent_ += vrmlEventDelegate;
			}
		}

		/// <summary>
		/// Remove the VrmlEventDelegate that is receiving events from EventOutMFFloat
		/// </summary>
		/// <param name="vrmlEventDelegate">the delegate that should stop to receive events</param>
		///	<remarks>Vrml.EAI.Event.VrmlEventDelegate is outdated. <see cref="Vrml.EAI.Event.VrmlEventHandler">Use the VrmlEvent event instead.</see></remarks>
		[Obsolete]
		public override void RemoveVrmlEventDelegate(global::Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate)
		{
			if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();

			lock(this)
			{
				onEvent_ -= vrmlEventDelegate;
				if (vrmlEvent_ == null && onEvent_ == null) 
				{
					internal_StopEvents(field_, listener_);
					listener_  = IntPtr.Zero;
				}
			}
		}

		#endregion public functions

		#region private functions

		/// <summary>
		/// Invoked by the native listener. Obsolete delegates run first, then VrmlEvent handlers,
		/// and both receive the current UserData.
		/// </summary>
		private void RaiseEvent(double timestamp)
		{
			global::Vrml.EAI.Event.VrmlEventDelegate onEvent = onEvent_;
			if(onEvent != null) 
        	{
				onEvent(new global::Vrml.EAI.Event.VrmlEvent(this, timestamp, userData_));
			}

			global::Vrml.EAI.Event.VrmlEventHandler vrmlEvent = vrmlEvent_;
			if(vrmlEvent != null) 
			{
				vrmlEvent(this, new global::Vrml.EAI.Event.VrmlEventArgs(timestamp, userData_));
			}
		}
		#endregion private functions

		#region private members

		/// <summary>
		/// This is the delegate passed to internal_StartEvents. It must stay referenced while a
		/// listener is active.
		/// </summary>
		private RaiseEventDelegate raiseEventDelegate_;
		private InternalNode node_;
		private IntPtr field_;
		/// <summary>
		/// Handle returned by internal_StartEvents. It is zero while no native listener is running.
		/// </summary>
		private IntPtr listener_;
		private object userData_ = null;

		#endregion private members

	}

}
