/*
 * Carries an outSlot integer and a double timestamp. Both are written after the base event's
 * fields and read back in the same order.
 */
using System;

using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	internal class OutSlotChangedEvent : BaseEvent
	{
		public const short TYPE_ID = 244;
		/// <summary>
		/// Both fields stay at their defaults of 0 after the parameterless constructor until the
		/// setters or GetFields fill them.
		/// </summary>
		private 	int		outSlot_;
		private 	double		timestamp_;

		public OutSlotChangedEvent() : base() {
		}
		
		public OutSlotChangedEvent( int requestID, int outSlot, double timestamp ) : base( requestID ) {
			this.outSlot_ = outSlot;
			this.timestamp_ = timestamp;
		}

	    
	    	// int 		outSlot
		public int OutSlot { 
			get { return this.outSlot_;  }
			set { this.outSlot_ = value; }
		}
	    
	    	// double 	timestamp
		public double Timestamp { 
			get { return this.timestamp_;  }
			set { this.timestamp_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_OutSlotChangedEvent_; }
		}
		
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );

			Event.AddFieldInt( binWriter, this.outSlot_ );
			Event.AddFieldDouble( binWriter, this.timestamp_ );
		}


		/// <summary>
		/// Must read the int before the double to mirror AddFields; any change to the order in one
		/// method must be made in the other.
		/// </summary>
		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
	
			this.outSlot_ 	 	= Event.GetFieldInt( binReader );
			this.timestamp_ 	 	= Event.GetFieldDouble( binReader );
		}
	}
}
