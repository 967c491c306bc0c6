using System;
using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A GetValueRequest event ...
	internal class GetValueRequest : BaseEvent
	{
		/// <summary>
		/// Type id 235; the answer arrives as GetValueReply (236).
		/// </summary>
		public const short TYPE_ID = 235;
		private 	int 		field_ 		= 0; 	// int 		field	    
		/// <summary>
		/// Index and component default to -1 when the parameterless constructor is used.
		/// </summary>
		private 	int 		index_ 		= -1; // int 		index	    
		private 	short 	component_ 	= -1; // short 	component    
		
		public GetValueRequest() : base() {
		}
		
		public GetValueRequest( int requestID, int field, int index, short component ) : base( requestID ) {
			this.field_ 	= field;
			this.index_ 	= index;
			this.component_ 	= component;
		}

	    
		/// <summary>
		/// Getter and Setter for Field // int 		field	    
		/// </summary>
		public int Field { 
			get { return this.field_;  }
			set { this.field_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for Index // int 		index	    
		/// </summary>
		public int Index { 
			get { return this.index_;  }
			set { this.index_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for Component // short 	component    
		/// </summary>
		public short Component { 
			get { return this.component_;  }
			set { this.component_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_GetValueRequest_; }
		}
		
		/// <summary>
		/// Wire order is field (int), index (int), component (short); GetFields mirrors it exactly.
		/// </summary>
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			Event.AddFieldInt( binWriter, this.field_ );
			Event.AddFieldInt( binWriter, this.index_ );
			Event.AddFieldShort( binWriter, this.component_ );
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			this.field_ 	 = Event.GetFieldInt( binReader );
			this.index_ 	 = Event.GetFieldInt( binReader );
			this.component_  = Event.GetFieldShort( binReader );
		}
	}
}
