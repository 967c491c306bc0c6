/*
 * Exposes a multi-valued float output field of an external browser, addressed by an integer
 * handle. Each read fetches the field's bytes from the browser and decodes them as a big-endian
 * Int32 count followed by that many big-endian singles. The VrmlEvent event and the obsolete
 * delegate methods share one registration with the browser. outSlotDelegate_ is handed over when
 * the first subscriber of either kind arrives and released once both handler lists are empty.
 * Browser callbacks then reach RaiseEvent, which notifies both lists together with the stored
 * UserData.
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
	sealed class EventOutMFFloat : global::Vrml.EAI.Field.EventOutMFFloat
	{
		Browser browser_ = null;
		/// <summary>
		/// Browser-side identifier of the field; reads, interest registration, equality and the
		/// hash code all go through it.
		/// </summary>
		int handle_ = 0;
		
		internal EventOutMFFloat(Browser browser, int handle)
		{
			browser_ = browser;
			handle_ = handle;
			// Created once, so the same delegate instance is passed to both
			// RegisterOutSlotInterest and DisposeOutSlotInterest.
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
					// Register only when going from no subscribers to one, counting the obsolete
					// onEvent_ list as well, so several handlers of either kind still share one
					// registration.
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
					// Checked after the removal, so interest is dropped only when the last handler
					// of both lists is gone.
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
		/// Releases the field's handle at the browser when this wrapper is collected; any exception
		/// is swallowed so that nothing escapes the finalizer.
		/// </summary>
		~EventOutMFFloat()
		{
			try 
			{
				browser_.UnregisterField(handle_);
			}
			catch
			{
			}
		}
		
		public override float[] GetValue()
		{
			try
			{
				byte[] b = browser_.GetFieldValue(handle_);
				MemoryStream ms = new MemoryStream(b);
				BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
				// Layout is an Int32 element count, then one 4-byte single per element; a count of
				// 2 means 4 + 2 × 4 = 12 bytes. An IOException from the reader surfaces as a
				// ConnectionException.
				int numElements = r.ReadInt32();
				float[] result = new float[numElements];
				for( int i=0; i<numElements;i++ )
				{
					result[i] = r.ReadSingle();
				}
				return result;
			}
			catch ( IOException e )
			{
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		/// <summary>
		/// Fills the caller's array instead of allocating one; vec must have at least as many slots
		/// as the field has elements, and slots beyond that count keep their old values.
		/// </summary>
		public override void GetValue(float[] vec)
		{
			try
			{
				byte[] b = browser_.GetFieldValue(handle_);
				MemoryStream ms = new MemoryStream(b);
				BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
				int numElements = r.ReadInt32();
				for( int i=0; i<numElements;i++ )
				{
					vec[i] = r.ReadSingle();
				}
			}
			catch ( IOException e )
			{
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}
		
		public override float Get1Value(int index)
		{
            try
            {
                byte[] b = browser_.Get1FieldValue(handle_, index);
                // A null reply for the requested index is reported as an index error rather than a
                // connection failure.
                if (b == null)
                {
                    throw new System.IndexOutOfRangeException();
                }
                MemoryStream ms = new MemoryStream(b);
                BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
                return r.ReadSingle();
            }
            catch (IOException e)
            {
                throw new global::Vrml.EAI.ConnectionException(e.Message);
            }
        }
		
		private OutSlotDelegate outSlotDelegate_;
		
		
		public bool Equals(EventOutMFFloat other) {
			// Two wrappers are equal when they refer to the same browser handle, which agrees with
			// GetHashCode returning the handle itself.
			return other != null && handle_ == other.handle_;
		}
		public override bool Equals(object other)
		{
			if( !(other is EventOutMFFloat ) ) return false;
			return handle_ == ((EventOutMFFloat)other).handle_;
		}
		public override int GetHashCode()
		{
			return handle_;
		}

		/// <summary>
		/// Invoked through outSlotDelegate_ with the event timestamp; the obsolete list is notified
		/// first and the VrmlEvent handlers second, each receiving the current UserData.
		/// </summary>
		private void RaiseEvent(double timestamp)
		{
			try
			{
				if (onEvent_ != null) {
					onEvent_( new VrmlEvent(this, timestamp, userData_));
				}
			}catch {}
			// Separate try blocks keep an exception from an obsolete handler from skipping the
			// VrmlEvent handlers; within one list, a throwing handler still stops the handlers
			// after it.
			try
			{
				if (vrmlEvent_ != null) {
					vrmlEvent_( this, new VrmlEventArgs(timestamp, userData_));
				}
			}catch {}
		}
	}
}
