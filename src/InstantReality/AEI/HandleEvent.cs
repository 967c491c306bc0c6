using System;

using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	/// <summary>
	/// Signals player that a handle event is issended.
	/// </summary>
	internal class HandleEvent : BaseEvent
	{
		/// <summary>
		/// Type id 226. The constants below are the eventType values carried in the payload, not
		/// message ids.
		/// </summary>
		public const short TYPE_ID 								= 226;
		public const short	TYPE_UNREGISTER_NODE			= 1;
		public const short	TYPE_UNREGISTER_FIELD			= 2;
		public const short	TYPE_UNREGISTER_OUTSLOT			= 3;
		/// <summary>
		/// Values 1 to 5 select the action applied to the handle; the receiver must use the same
		/// numbering.
		/// </summary>
		public const short	TYPE_REGISTER_OUTSLOT_INTEREST	= 4;
		public const short	TYPE_UNREGISTER_OUTSLOT_INTEREST	= 5;
		private short 	eventType_ = 0; // short 	eventType 	(IN)
		private int 		handle_ = 0;	// int 	handle  		(IN)

		public HandleEvent() : base() {
		}
		
		public HandleEvent( int requestID, short eventType, int handle ) : base( requestID ) {
			this.eventType_ = eventType;
			this.handle_ = handle;
		}

		/// <summary>
		/// Getter and Setter for EventType // short 	eventType 	(IN)
		/// </summary>
		public short EventType { 
			get { return this.eventType_;  }
			set { this.eventType_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for Handle // int 	handle  		(IN)
		/// </summary>
		public int Handle { 
			get { return this.handle_;  }
			set { this.handle_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		/// <summary>
		/// Written as Hermes.EventType because this class has its own EventType property that would
		/// otherwise shadow the type name.
		/// </summary>
		public override Hermes.EventType Type {
			get { return BaseEvent.type_HandleEvent_; }
		}
		
		/// <summary>
		/// Payload is eventType as a short followed by handle as an int.
		/// </summary>
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			Event.AddFieldShort( binWriter, this.eventType_ );
			Event.AddFieldInt( binWriter, this.handle_ );
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
	
			this.eventType_  = Event.GetFieldShort( binReader );
			this.handle_  = Event.GetFieldInt( binReader );
		}
	}
}
