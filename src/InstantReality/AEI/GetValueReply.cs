using System;
using Net = System.Net;
using IO = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	/// <summary>
	/// Carries a raw value as bytes, answering GetValueRequest (235).
	/// </summary>
	internal class GetValueReply : BaseEvent
	{
		/// <summary>
		/// Type id 236.
		/// </summary>
		public const short TYPE_ID = 236;
		private 	byte[] data_ = null; // uchar 	data[size]    
		
		public GetValueReply() : base() {
		}
		
		public GetValueReply( int requestID ) : base( requestID ) {	
		}

	    
		/// <summary>
		/// Getter and Setter for Data // uchar 	data[size]    
		/// </summary>
		public byte[] Data { 
			get { return this.data_;  }
			set { this.data_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_GetValueReply_; }
		}
		
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			// A null array is written as a length of zero with no bytes following it.
			if( this.data_ == null ) {
				Event.AddFieldShort( binWriter, 0 );
			} else {
				// The length is sent as an unsigned short, so up to 65535 bytes.
				Event.AddFieldUShort( binWriter, (ushort)this.data_.Length );
				binWriter.Write( this.data_ );
			}
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			int length = Event.GetFieldUShort( binReader );
			
			// A length of zero gives null, matching the writer.
			if( length == 0 ) {
				this.data_ = null;
			} else {
				this.data_ = binReader.ReadBytes( length );
			}
		}
	}
}
