using System;
using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A StatusReply event is send as reply to requests.
	internal class StatusReply : BaseEvent
	{
		// status identifier
		public const short TYPE_ID = 228;
		
		///	If everything was ok Browser class will get a status OK status thats why 1 is used
		public const short	STATUS_OK						= 1;
		/// <summary>
		/// Status codes 2 to 5 report failures; only STATUS_OK (1) means success.
		/// </summary>
		public const short	STATUS_UNKNOWN_OUTSLOT			= 2;
		public const short	STATUS_UNKNOWN_INSLOT			= 3;
		public const short	STATUS_INVALID_URL				= 4;
		public const short	STATUS_ERROR		 			= 5;
		/// <summary>
		/// Zero matches none of the codes, so an unset status does not read as OK.
		/// </summary>
		private 	short 	status_ 			= 0;
	
		public StatusReply() : base() {
		}
		
		public StatusReply( int requestID, short status ) : base( requestID ) {
			this.status_ = status;	
		}

		public short Status { 
			get { return this.status_;  }
			set { this.status_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_StatusReply_; }
		}
		
		/// <summary>
		/// Payload is the status as a short.
		/// </summary>
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			Event.AddFieldShort( binWriter, this.status_ );
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			this.status_ = Event.GetFieldShort( binReader );
		}
	}
}
