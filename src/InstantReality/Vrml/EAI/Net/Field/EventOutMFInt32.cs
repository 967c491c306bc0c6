/*
 * Exposes a multi-valued Int32 output field of an external browser, identified by an integer
 * handle. Values are fetched as bytes from the browser and decoded as a big-endian Int32 count
 * followed by that many big-endian Int32 elements. VrmlEvent handlers and the obsolete delegates
 * share one browser registration. It is made when the first handler of either kind subscribes and
 * disposed when both lists are empty again. While registered, browser callbacks arrive at
 * RaiseEvent, which forwards the timestamp and UserData to both lists.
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
	sealed class EventOutMFInt32 : global::Vrml.EAI.Field.EventOutMFInt32
	{
		Browser browser_ = null;
		/// <summary>
		/// Identifies the field at the browser and also defines equality and the hash code of this
		/// wrapper.
		/// </summary>
		int handle_ = 0;
		
		internal EventOutMFInt32(Browser browser, int handle)
		{
			browser_ = browser;
			handle_ = handle;
			// Kept in a field so that registration and disposal both use this one delegate
			// instance.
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
					// Both handler lists are checked, so interest is registered once no matter
					// which subscription style comes first.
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
					// Evaluated after the handler is removed, so the browser keeps delivering
					// while any handler of either list remains.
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
		
        /// <summary>
        /// Opaque caller value, copied into every event raised by RaiseEvent.
        /// </summary>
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
				// Same first-subscriber rule as the VrmlEvent add accessor, applied to the
				// obsolete list.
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
		/// Tells the browser the handle is no longer used once this wrapper is collected;
		/// exceptions are swallowed so that none leave the finalizer.
		/// </summary>
		~EventOutMFInt32()
		{
			try 
			{
				browser_.UnregisterField(handle_);
			}
			catch
			{
			}
		}
		
		public override int[] GetValue()
		{
			try
			{
				byte[] b = browser_.GetFieldValue(handle_);
				MemoryStream ms = new MemoryStream(b);
				BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
				// The count prefixes the elements, so 3 values occupy 4 + 3 × 4 = 16 bytes; an
				// IOException from the reader becomes a ConnectionException.
				int numElements = r.ReadInt32();
				int[] result = new int[numElements];
				for( int i=0; i<numElements;i++ )
				{
					result[i] = r.ReadInt32();
				}
				return result;
			}
			catch ( IOException e )
			{
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		/// <summary>
		/// Writes into the caller's array; vec needs at least as many slots as there are elements,
		/// and extra slots are left untouched.
		/// </summary>
		public override void GetValue(int[] vec)
		{
			try
			{
				byte[] b = browser_.GetFieldValue(handle_);
				MemoryStream ms = new MemoryStream(b);
				BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
				int numElements = r.ReadInt32();
				for( int i=0; i<numElements;i++ )
				{
					vec[i] = r.ReadInt32();
				}
			}
			catch ( IOException e )
			{
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}
		
		public override int Get1Value(int index)
		{
            try
            {
                byte[] b = browser_.Get1FieldValue(handle_, index);
                // A null reply for this index is turned into an IndexOutOfRangeException.
                if (b == null)
                {
                    throw new System.IndexOutOfRangeException();
                }
                MemoryStream ms = new MemoryStream(b);
                BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
                return r.ReadInt32();
            }
            catch (IOException e)
            {
                throw new global::Vrml.EAI.ConnectionException(e.Message);
            }
        }
		
		private OutSlotDelegate outSlotDelegate_;
		
		
		public bool Equals(EventOutMFInt32 other) {
			// Equality depends only on the handle, so distinct wrappers for the same handle
			// compare equal and hash alike.
			return other != null && handle_ == other.handle_;
		}
		public override bool Equals(object other)
		{
			if( !(other is EventOutMFInt32 ) ) return false;
			return handle_ == ((EventOutMFInt32)other).handle_;
		}
		public override int GetHashCode()
		{
			return handle_;
		}

		/// <summary>
		/// Runs on each browser callback for this field; obsolete delegates get a VrmlEvent built
		/// from this wrapper, while VrmlEvent handlers get this wrapper as sender plus
		/// VrmlEventArgs.
		/// </summary>
		private void RaiseEvent(double timestamp)
		{
			try
			{
				if (onEvent_ != null) {
					onEvent_( new VrmlEvent(this, timestamp, userData_));
				}
			}catch {}
			// Kept separate from the first try so that a failure in the obsolete list does not
			// keep the VrmlEvent handlers from running.
			try
			{
				if (vrmlEvent_ != null) {
					vrmlEvent_( this, new VrmlEventArgs(timestamp, userData_));
				}
			}catch {}
		}
	}
}
