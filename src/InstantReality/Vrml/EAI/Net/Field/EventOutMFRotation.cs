/*
 * Exposes a multi-valued rotation output field of an external browser. Each element is four
 * big-endian singles, preceded in a full read by an Int32 element count. Values can be returned as
 * a new jagged array, copied into a caller's jagged or flat array, or read one element at a time
 * through a per-index request to the browser. Subscription works as in the other output fields:
 * the first handler of either VrmlEvent or the obsolete delegate list registers outSlotDelegate_
 * with the browser, and removing the last one disposes it. Callbacks flow into RaiseEvent.
 */
using System;
using InstantReality.Vrml.EAI.Net;
using Vrml.EAI;
using System.IO;
using Hermes;
using static InstantReality.AEI.Client;
using Vrml.EAI.Event;

namespace InstantReality.Vrml.EAI.Net.Field
{
	sealed class EventOutMFRotation : global::Vrml.EAI.Field.EventOutMFRotation
	{
		Browser browser_ = null;
		/// <summary>
		/// Browser-side handle of the field, used for every request as well as for Equals and
		/// GetHashCode.
		/// </summary>
		int handle_ = 0;
		
		internal EventOutMFRotation(Browser browser, int handle)
		{
			browser_ = browser;
			handle_ = handle;
			// One delegate instance for the lifetime of the wrapper, so the browser can match the
			// later disposal to the registration.
			outSlotDelegate_ = new OutSlotDelegate(RaiseEvent);
		}

		#region class Field
		/**
		 * get the number of elements in this field assuming this field is a MFType.
		 * @return the number of elements in this field
		 * @exception InvalidComponentException
		 *       if this is not a MFType
		 * @exception InvalidBindingException
		 *       if this instance is disposed
		 * @exception ConnectionException
		 *       if any fatal failure occurs while communicating
		 *       with the external browser   
		 */
		public override int Size { 
			get {
				return browser_.GetFieldSize(handle_);
			}
		}
		#endregion


		#region class EventOut
		public override event VrmlEventHandler VrmlEvent {
			add {
				lock (this) {
					// Registers only when neither list has a handler yet, so mixing VrmlEvent and
					// obsolete subscribers gives a single registration.
					if( vrmlEvent_ == null && onEvent_ == null ) 
					{
						browser_.RegisterOutSlotInterest(handle_, outSlotDelegate_);
					}
					vrmlEvent_ += value;
				}
			}
			remove {
				lock (this) {
					vrmlEvent_ -= value;
					// Interest is disposed only after the removal has emptied both lists.
					if( vrmlEvent_ == null && onEvent_ == null )
					{
						browser_.DisposeOutSlotInterest(handle_, outSlotDelegate_);
					}
				}
			}
		}

		private VrmlEventHandler vrmlEvent_;
		#endregion

		#region Metodos da definicao de fields

		/**
		 * getter for UserData property.
		 */
		public override object UserData {
			get {
				return userData_;
			}
			set {
				userData_ = value;
			}
		}
		
        object userData_ = null;
		
		/**
		 * @deprecated
		 * AddVrmlEventDelegate is replaced by the VrmlEvent event.
		 * ex.
		 * <CODE>
		 * void HandleVrmlEvent(object sender, VrmlEventArgs args) {
		 *     ... (your code here) ...
		 * }
		 * ...
		 * sampleField.VrmlEvent += new VrmlEventHandler( this.HandleVrmlEvent )
		 * </CODE>
		 */
		[Obsolete("AddVrmlEventDelegate is replaced by VrmlEvent event.")]
		public override void AddVrmlEventDelegate(VrmlEventDelegate vrmlEventDelegate)
		{
			lock (this) {
				// Uses the same empty-on-both-lists test as the VrmlEvent accessor, so the two
				// styles share one registration.
				if( vrmlEvent_ == null && onEvent_ == null ) 
				{
					browser_.RegisterOutSlotInterest(handle_, outSlotDelegate_);
				}
				onEvent_ += vrmlEventDelegate;
			}
		}

		/**
		 * @deprecated
		 * RemoveVrmlEventDelegate is replaced by the VrmlEvent event.
		 * ex.
		 * <CODE>
		 * void HandleVrmlEvent(object sender, VrmlEventArgs args) {
		 *     ... (your code here) ...
		 * }
		 * ...
		 * sampleField.VrmlEvent += new VrmlEventHandler( this.HandleVrmlEvent )
		 * </CODE>
		 */
		[Obsolete("RemoveVrmlEventDelegate is replaced by VrmlEvent event.")]
		public override void RemoveVrmlEventDelegate(VrmlEventDelegate vrmlEventDelegate)
		{
			lock (this) {
				onEvent_ -= vrmlEventDelegate;
				if( vrmlEvent_ == null && onEvent_ == null )
				{
					browser_.DisposeOutSlotInterest(handle_, outSlotDelegate_);
				}
			}
		}
		

		[Obsolete("OnEvent is replaced by VrmlEvent event.")]
		private event VrmlEventDelegate onEvent_;

		#endregion

		/// <summary>
		/// Unregisters the handle when the wrapper is collected; a failing browser call is ignored
		/// so that no exception leaves the finalizer.
		/// </summary>
		~EventOutMFRotation()
		{
			try 
			{
				browser_.UnregisterField(handle_);
			}
			catch
			{
			}
		}
		
		public override float[][] GetValue()
		{
			try
			{
				byte[] b = browser_.GetFieldValue(handle_);
				MemoryStream ms = new MemoryStream(b);
				BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
				// Each element takes 16 bytes, so a count of 2 means 4 + 2 × 16 = 36 bytes in
				// total; an IOException from the reader is rethrown as a ConnectionException.
				int numElements = r.ReadInt32();
				float[][] result = new float[numElements][];
				for( int i=0; i<numElements;i++ )
				{
					// A fresh four-float array per element, so callers never share element arrays.
					result[i] = new float[4];
					result[i][0] = r.ReadSingle();
					result[i][1] = r.ReadSingle();
					result[i][2] = r.ReadSingle();
					result[i][3] = r.ReadSingle();
				}
				return result;
			}
			catch ( IOException e )
			{
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		/// <summary>
		/// Copies into existing rows; vec needs at least count rows, each with four slots, and rows
		/// beyond the count stay unchanged.
		/// </summary>
		public override void GetValue(float[][] vec)
		{
			try
			{
				byte[] b = browser_.GetFieldValue(handle_);
				MemoryStream ms = new MemoryStream(b);
				BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
				int numElements = r.ReadInt32();
				for( int i=0; i<numElements;i++ )
				{
					vec[i][0] = r.ReadSingle();
					vec[i][1] = r.ReadSingle();
					vec[i][2] = r.ReadSingle();
					vec[i][3] = r.ReadSingle();
				}
			}
			catch ( IOException e )
			{
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		public override void GetValue(float[] vec)
		{
			try
			{
				byte[] b = browser_.GetFieldValue(handle_);
				MemoryStream ms = new MemoryStream(b);
				BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
				int numElements = r.ReadInt32();
				// Flat layout: element i lands in vec[4i] to vec[4i+3], so 3 rotations fill 12
				// slots and k ends at 12; vec must be at least four times the element count.
				int k = 0;
				for( int i=0; i<numElements;i++ )
				{
					vec[k++] = r.ReadSingle();
					vec[k++] = r.ReadSingle();
					vec[k++] = r.ReadSingle();
					vec[k++] = r.ReadSingle();
				}
			}
			catch ( IOException e )
			{
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		public override float[] Get1Value(int index)
        {
            try
            {
                // The per-index reply carries only the four singles of that element, with no count
                // prefix.
                byte[] b = browser_.Get1FieldValue(handle_, index);
                if (b == null)
                {
                    // A null reply for the index is reported as an index error rather than a
                    // connection failure.
                    throw new System.IndexOutOfRangeException();
                }
                MemoryStream ms = new MemoryStream(b);
                BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
                float[] result = new float[4];
                result[0] = r.ReadSingle();
                result[1] = r.ReadSingle();
                result[2] = r.ReadSingle();
                result[3] = r.ReadSingle();
                return result;
            }
            catch (IOException e)
            {
                throw new global::Vrml.EAI.ConnectionException(e.Message);
            }
        }
		

		/// <summary>
		/// Same per-index read as above, but writes into col, which needs at least four slots.
		/// </summary>
		public override void Get1Value(int index, float[] col)
        {
            try
            {
                byte[] b = browser_.Get1FieldValue(handle_, index);
                if (b == null)
                {
                    throw new System.IndexOutOfRangeException();
                }
                MemoryStream ms = new MemoryStream(b);
                BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
                col[0] = r.ReadSingle();
                col[1] = r.ReadSingle();
                col[2] = r.ReadSingle();
                col[3] = r.ReadSingle();
            }
            catch (IOException e)
            {
                throw new global::Vrml.EAI.ConnectionException(e.Message);
            }
        }
		
		private OutSlotDelegate outSlotDelegate_;
		
		
		public bool Equals(EventOutMFRotation other) {
			// Wrappers with the same handle are equal, consistent with GetHashCode returning the
			// handle.
			return other != null && handle_ == other.handle_;
		}
		public override bool Equals(object other)
		{
			if( !(other is EventOutMFRotation ) ) return false;
			return handle_ == ((EventOutMFRotation)other).handle_;
		}
		public override int GetHashCode()
		{
			return handle_;
		}

		/// <summary>
		/// Browser callback target; obsolete delegates are notified before VrmlEvent handlers, and
		/// both receive the timestamp and the current UserData.
		/// </summary>
		private void RaiseEvent(double timestamp)
		{
			try
			{
				if (onEvent_ != null) {
					onEvent_( new VrmlEvent(this, timestamp, userData_));
				}
			}catch {}
			// A second try block lets VrmlEvent handlers still run after an obsolete handler
			// throws; within a list, a throwing handler stops the handlers after it.
			try
			{
				if (vrmlEvent_ != null) {
					vrmlEvent_( this, new VrmlEventArgs(timestamp, userData_));
				}
			}catch {}
		}
	}
}
