using System;

using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A GetSizeReply event carries the size of a field.
	internal class GetSizeReply : BaseEvent
	{
		/// <summary>
		/// Type id 232 pairs with GetSizeRequest (231).
		/// </summary>
		public const short TYPE_ID = 232;
		private 	int 		size_		= 0; // int 	size
		
		public GetSizeReply() : base() {
		}
		
		/// <summary>
		/// Size is not set here; assign it through the Size property before sending.
		/// </summary>
		public GetSizeReply( int requestID ) : base( requestID ) {	
		}

	    
		/// <summary>
		/// Getter and Setter for Size // int 	size    (IN)
		/// </summary>
		public int Size { 
			get { return this.size_;  }
			set { this.size_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_GetSizeReply_; }
		}
		
		/// <summary>
		/// The only payload after the base fields is one int holding the size.
		/// </summary>
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );

			Event.AddFieldInt( binWriter, this.size_ );
		}

		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
	
			this.size_ = Event.GetFieldInt( binReader );
		}
	}
}
