/*
 * Carries one integer field value and writes it after the base event's fields. GetFields reads it
 * back from the same position, so the write and the read must stay in step.
 */
using System;
using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A GetSizeRequest event ...
	internal class GetSizeRequest : BaseEvent
	{
		public const short TYPE_ID = 231;
		/// <summary>
		/// Stays 0 after the parameterless constructor until GetFields or the Field setter fills
		/// it.
		/// </summary>
		private 	int 		field_	= 0; // int 		field (OUT)

		public GetSizeRequest() : base() {
		}
		
		public GetSizeRequest( int requestID, int field ) : base( requestID ) {
			this.field_ = field;	
		}

	    
		/// <summary>
		/// Getter and Setter for Field // int 		field (OUT)
		/// </summary>
		public int Field { 
			get { return this.field_;  }
			set { this.field_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_GetSizeRequest_; }
		}
		
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			Event.AddFieldInt( binWriter, this.field_ );
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			this.field_ = Event.GetFieldInt( binReader );
		}
	}
}
