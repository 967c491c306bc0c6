using System;
using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A RegisterNodeRequest event asks to register a node by name.
	internal class RegisterNodeRequest : BaseEvent
	{
		/// <summary>
		/// Type id 224; a successful answer is RegisterNodeReply (225).
		/// </summary>
		public const short TYPE_ID = 224;
		private 	string name_; // string name
		
		public RegisterNodeRequest() : base() {
		}
		
		public RegisterNodeRequest( int requestID, string name ) : base( requestID ) {
			this.name_ = name;	
		}

	    
		/// <summary>
		/// Getter and Setter for Name // string name
		/// </summary>
		public string Name { 
			get { return this.name_;  }
			set { this.name_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_RegisterNodeRequest_; }
		}
		
		/// <summary>
		/// The only payload is the node name as a string.
		/// </summary>
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			Event.AddFieldString(binWriter, this.name_ );
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			this.name_ = Event.GetFieldString( binReader );
		}
	}
}
