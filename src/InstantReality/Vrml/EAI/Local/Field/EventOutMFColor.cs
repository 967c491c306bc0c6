using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
	/////////////////////////////////////////////////////////////////////////
	//	[interface] MFColor
	/////////////////////////////////////////////////////////////////////////
	internal sealed class EventOutMFColor : global::Vrml.EAI.Field.EventOutMFColor, IDisposable
	{
		#region delegate definitions 

		/// <summary>
		/// Signature of the callback handed to the native engine. It carries only the event
		/// timestamp, so RaiseEvent supplies the sender and UserData itself.
		/// </summary>
		private delegate void RaiseEventDelegate(double timestamp);

		#endregion

		#region constructor/destructor

		/// <summary>
		/// The wrapper keeps the field handle it is given. Every member treats a zero handle as
		/// disposed and throws InvalidEventOutException.
		/// </summary>
		internal EventOutMFColor(InternalNode node, IntPtr field)
		{
			node_ = node;
			field_ = field;
		}

		/// <summary>
		/// Runs only when Dispose was never called, so a native listener still registered for this
		/// object is stopped.
		/// </summary>
		~EventOutMFColor()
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
        /// Returns a pointer to the packed colour data and, through numValues, the number of RGB
        /// triplets rather than the number of floats.
        /// </summary>
        [DllImport("dotNET_link", EntryPoint = "dotNet_MFColor_GetValue",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode,
             CallingConvention = CallingConvention.Cdecl)]
        static private extern IntPtr internal_GetValue(IntPtr field, out int numValues);

        /// <summary>
        /// Writes one RGB triplet into the array it is given, so callers must pass at least three
        /// floats.
        /// </summary>
        [DllImport("dotNET_link", EntryPoint = "dotNet_MFColor_Get1Value",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode,
             CallingConvention = CallingConvention.Cdecl)]
        static private extern void internal_Get1Value(IntPtr field, int index, [Out] float[] value);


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
		/// Number of colors in Vrml.Field.MFColor.
		/// </summary>
		/// <returns>the number of colors that are present in the Vrml.Field.MFColor</returns>
		/// <exception cref="Vrml.EAI.Field.InvalidEventOutException">If the Vrml.EAI.Field.EventOutMFColor isnt valid</exception>
		public override int Size
		{
			get
			{
				if (field_ == IntPtr.Zero)
					throw new global::Vrml.EAI.Field.InvalidEventOutException();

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
					// One native listener serves both the VrmlEvent handlers and the obsolete
					// delegates. It is started only when the first subscriber of either kind
					// arrives.
					if(vrmlEvent_ == null && onEvent_ == null) 
					{
						// The delegate is created once and kept in a field so the garbage
						// collector cannot reclaim it while native code still holds the callback.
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
					// The native listener is stopped only once no subscriber of either kind is
					// left.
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
		/// Everything is inside the zero check, so a second call does nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (field_ != IntPtr.Zero)
			{
                // Stopping needs the field handle, so it must happen before field_ is cleared
                // below.
                if (listener_ != IntPtr.Zero)
                {
                    internal_StopEvents(field_, listener_);
                    listener_  = IntPtr.Zero;
                }

				// The callback delegate is released only after the native listener has been
				// stopped.
				raiseEventDelegate_ = null;
				userData_ = null;
				node_ = null;
				field_ = IntPtr.Zero;
				onEvent_ = null;
				vrmlEvent_ = null;
			}
		}

		/// <summary>
		/// A RGB three-dimensional vector. Values in a Vrml.Field.MFColor[][] are three floating point numbers defining a red-green-blue triplet.
		/// 
		/// </summary>
		/// <returns>a array of float[3] that for the three values of color (red green and blue) </returns>
		/// <exception cref="Vrml.EAI.Field.InvalidEventOutException">If the Vrml.EAI.Field.EventOutMFColor isnt valid</exception>
		public override float[][] GetValue()
		{
			if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();

            int numValues;
            IntPtr pointer = internal_GetValue(field_, out numValues);

            // One float[3] per colour: a field of 4 colours gives 4 rows of 3 floats.
            float[][] values = new float[numValues][];

            for (int i = 0; i < numValues; i++)
            {
                values[i] = new float[3];
                Marshal.Copy(pointer, values[i], 0, 3);
                // Each triplet is 3 floats of 4 bytes, so colour i starts 12 * i bytes in, and the
                // third colour starts at byte 24. ToInt64 keeps the arithmetic valid for 64-bit
                // pointers.
                pointer = new IntPtr(pointer.ToInt64() + 3 * 4);
            }
            return values;
		}

		/// <summary>
		/// A RGB three-dimensional vector. Values in a Vrml.Field.MFColor[][] are three floating point numbers defining a red-green-blue triplet.
		/// 
		/// </summary>
		/// <param name="vec">a array of float[3] that will contain the values present in the field</param>
		/// <exception cref="Vrml.EAI.Field.InvalidEventOutException">If the Vrml.EAI.Field.EventOutMFColor isnt valid</exception>
		/// <exception cref="System.IndexOutOfRangeException">If the array vec haven't the appropriate size </exception>
		public override void GetValue(float[][] vec)
		{
            if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();

            int numValues;
            IntPtr pointer = internal_GetValue(field_, out numValues);

            // There is no size check, so vec needs at least numValues rows, each holding three or
            // more floats.
            for (int i = 0; i < numValues; i++)
            {
                Marshal.Copy(pointer, vec[i], 0, 3);
                pointer = new IntPtr(pointer.ToInt64() + 3 * 4);
            }

		}

		public override void GetValue(float[] vec)
		{
			if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();

            int numValues;
            IntPtr pointer = internal_GetValue(field_, out numValues);
 
            // The copy is flat, so vec needs numValues * 3 floats: 4 colours fill vec[0] through
            // vec[11]. The guard avoids touching the pointer when the field is empty.
            if (numValues>0)
                Marshal.Copy(pointer, vec, 0, numValues * 3);

		}

		/// <summary>
		/// A RGB three-dimensional vector. Values in a Vrml.Field.MFColor[][] are three floating point numbers defining a red-green-blue triplet.
		/// 
		/// </summary>
		/// <param name="index">the position in the array where the value should be read</param>
		/// <returns>the float[3] present in the position pointer by the index or throw an exception if the array index is out of bounds.</returns>
		/// <exception cref="Vrml.EAI.Field.InvalidEventOutException">If the Vrml.EAI.Field.EventOutMFColor isnt valid</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">If the index is out of bounds</exception>
		public override float[] Get1Value( int index)
		{
			if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();
			// The upper bound is read from the native field on every call.
			if (index < 0 || index >= internal_GetSize(field_)) throw new ArgumentOutOfRangeException("index");

            float[] retVal = new float[3];
            internal_Get1Value(field_, index, retVal);
            return retVal;
		}

		/// <summary>
		/// A RGB three-dimensional vector. Values in a Vrml.Field.MFColor[][] are three floating point numbers defining a red-green-blue triplet.
		/// 
		/// </summary>
		/// <param name="index">the position in the array where the value should be read</param>
		/// <param name="col">a float[3] that is where the read value will be placed</param>
		/// <exception cref="Vrml.EAI.Field.InvalidEventOutException">If the Vrml.EAI.Field.EventOutMFColor isnt valid</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">If the index is out of bounds</exception>
		/// <exception cref="System.IndexOutOfRangeException">If the array col haven't the appropriate size</exception>
		public override void Get1Value(int index, float[] col)
		{
			if (field_ == IntPtr.Zero) throw new global::Vrml.EAI.Field.InvalidEventOutException();
			if (index < 0 || index >= internal_GetSize(field_)) throw new ArgumentOutOfRangeException("index");
			// This is rejected here because col goes straight to the native call, which expects
			// room for a whole triplet.
			if (col.Length < 3) throw new IndexOutOfRangeException();

            internal_Get1Value(field_, index, col);
		}

		/// <summary>
		/// Add a VrmlEventDelegate to receive events of Vrml.EAI.Field.EventOutMFColor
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
		/// Remove the VrmlEventDelegate that is receiving events from EventOutMFColor
		/// </summary>
		/// <param name="vrmlEventDelegate"> the delegate that should stop to receive events</param>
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
		/// Invoked by the native listener. Obsolete delegates run before VrmlEvent handlers, and
		/// both receive the current UserData.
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
