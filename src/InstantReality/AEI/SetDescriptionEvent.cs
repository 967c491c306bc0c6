/*
 * Carries one description string, written after the base event's fields and read back from the
 * same position.
 */
using System;
using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A SetDescriptionEvent event ...
	internal class SetDescriptionEvent : BaseEvent
	{
		public const short TYPE_ID = 241;
		/// <summary>
		/// Null until it is set through the constructor, the Description property or GetFields.
		/// </summary>
		private 	string	description_ = null; // string 	description (IN)
		
		public SetDescriptionEvent() : base() {
		}
		
		public SetDescriptionEvent( int requestID, string description ) : base( requestID ) {
			this.description_ = description;	
		}

	    
		/// <summary>
		/// Getter and Setter for Description // string 	description (IN)
		/// </summary>
		public string Description { 
			get { return this.description_;  }
			set { this.description_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_SetDescriptionEvent_; }
		}
		
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			Event.AddFieldString( binWriter, this.description_ );
		}


		/// <summary>
		/// Replaces any description set earlier with the string read from the stream, once the base
		/// event's fields have been consumed.
		/// </summary>
		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			this.description_  	= Event.GetFieldString( binReader );
		}
	}
}
