using System;
using InstantReality.Vrml.EAI.Net;
using Vrml.EAI;
using System.IO;
using Hermes;
using static InstantReality.AEI.Client;
using Vrml.EAI.Event;

namespace InstantReality.Vrml.EAI.Net.Field
{
	/// <summary>
	/// Wraps one multi-value node output field of the remote browser. Each node is rebuilt through
	/// browser_.AcquireNode on every read.
	/// </summary>
	sealed class EventOutMFNode : global::Vrml.EAI.Field.EventOutMFNode
	{
		Browser browser_ = null;
		int handle_ = 0;
		
		internal EventOutMFNode(Browser browser, int handle)
		{
			browser_ = browser;
			handle_ = handle;
			// One stored delegate instance pairs the register and dispose calls.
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
					// Interest is registered only when the first subscriber of either kind
					// arrives.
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
					// Interest is dropped only after both subscriber lists are empty.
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
		/// Runs on the finalizer thread; exceptions are swallowed.
		/// </summary>
		~EventOutMFNode()
		{
			try 
			{
				browser_.UnregisterField(handle_);
			}
			catch
			{
			}
		}
		
		public override global::Vrml.EAI.Node[] GetValue()
		{
			try
			{
				byte[] b = browser_.GetFieldValue(handle_);
				MemoryStream ms = new MemoryStream(b);
				BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
				// Each entry is a big-endian Int32 node handle; handle 0 is a null entry with no
				// further bytes, otherwise an Int32 length and that many UTF-8 type-name bytes follow.
				// Entries thus vary in size, so they must be read strictly in order.
				int numElements = r.ReadInt32();
				global::Vrml.EAI.Node[] result = new global::Vrml.EAI.Node[numElements];
				for( int i=0; i<numElements;i++ )
				{
					int nodeHandle = r.ReadInt32();
					if( nodeHandle == 0 ) // null
					{
						result[i] = null;
					} else {
						int typeLength = r.ReadInt32();
						String nodeType = System.Text.Encoding.UTF8.GetString(r.ReadBytes(typeLength));
						result[i] = browser_.AcquireNode(nodeHandle, nodeType);
					}
				}
				return result;
			}
			catch ( IOException e )
			{
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		/// <summary>
		/// The caller's array must hold at least the reported count; entries past it are left
		/// unchanged.
		/// </summary>
		public override void GetValue(global::Vrml.EAI.Node[] nodes)
		{
			try
			{
				byte[] b = browser_.GetFieldValue(handle_);
				MemoryStream ms = new MemoryStream(b);
				BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
				int numElements = r.ReadInt32();
				for( int i=0; i<numElements;i++ )
				{
					int nodeHandle = r.ReadInt32();
					if( nodeHandle == 0 ) // null
					{
						nodes[i] = null;
					} else {
						int typeLength = r.ReadInt32();
						String nodeType = System.Text.Encoding.UTF8.GetString(r.ReadBytes(typeLength));
						nodes[i] = browser_.AcquireNode(nodeHandle, nodeType);
					}
				}
			}
			catch ( IOException e )
			{
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}
		
		public override global::Vrml.EAI.Node Get1Value(int index)
        {
            try
            {
                byte[] b = browser_.Get1FieldValue(handle_, index);
                // A null reply stands for an index outside the field.
                if (b == null)
                {
                    throw new System.IndexOutOfRangeException();
                }
                MemoryStream ms = new MemoryStream(b);
                BigEndianBinaryReader r = new BigEndianBinaryReader(ms);
                // Same per-entry layout as in the full read: handle 0 means a null node.
                int nodeHandle = r.ReadInt32();
                if (nodeHandle == 0) // null
                {
                    return null;
                }
                else
                {
                    int typeLength = r.ReadInt32();
                    String nodeType = System.Text.Encoding.UTF8.GetString(r.ReadBytes(typeLength));
                    return browser_.AcquireNode(nodeHandle, nodeType);
                }
            }
            catch (IOException e)
            {
                throw new global::Vrml.EAI.ConnectionException(e.Message);
            }
        }
		
		private OutSlotDelegate outSlotDelegate_;
		
		
		public bool Equals(EventOutMFNode other) {
			return other != null && handle_ == other.handle_;
		}
		public override bool Equals(object other)
		{
			if( !(other is EventOutMFNode ) ) return false;
			return handle_ == ((EventOutMFNode)other).handle_;
		}
		public override int GetHashCode()
		{
			return handle_;
		}

		/// <summary>
		/// Each list runs in its own try so one failing handler does not block the other kind;
		/// exceptions are swallowed.
		/// </summary>
		private void RaiseEvent(double timestamp)
		{
			try
			{
				if (onEvent_ != null) {
					onEvent_( new VrmlEvent(this, timestamp, userData_));
				}
			}catch {}
			try
			{
				if (vrmlEvent_ != null) {
					vrmlEvent_( this, new VrmlEventArgs(timestamp, userData_));
				}
			}catch {}
		}
	}
}
