using System;
using Net = System.Net;
using IO = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A RegisterFieldRequest event registers a node field.
	internal class RegisterFieldRequest : BaseEvent
	{
		/// <summary>
		/// Type id 229; the reply is RegisterFieldReply (230).
		/// </summary>
		public const short TYPE_ID = 229;
		/// <summary>
		/// Access selectors are 0 to 2; ALL is the default when the parameterless constructor is
		/// used.
		/// </summary>
		public const short	EVENTOUT	= 0;
		public const short	EVENTIN	= 1;
		public const short	ALL		= 2;
		private 	int 		node_	= 0; 		// int 		node    
		private 	string 	name_	= null; 	// string 	name    
		private 	short 	accessType_	= ALL; 	// short 	accessType    
		
		public RegisterFieldRequest() : base() {
		}
		
		public RegisterFieldRequest( int requestID, int node, string name, short accessType ) : base( requestID ) {
			this.node_		= node;
			this.name_		= name;
			this.accessType_	= accessType;
		}

	    
		/// <summary>
		/// Getter and Setter for Node // int 		node    
		/// </summary>
		public int Node { 
			get { return this.node_;  }
			set { this.node_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for Name // string 	name    
		/// </summary>
		public string Name { 
			get { return this.name_;  }
			set { this.name_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for AccessType // short 	accessType    
		/// </summary>
		public short AccessType { 
			get { return this.accessType_;  }
			set { this.accessType_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_RegisterFieldRequest_; }
		}
		
		/// <summary>
		/// Payload is node (int), field name (string) and accessType (short), in that order.
		/// </summary>
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			Event.AddFieldInt( binWriter, this.node_ );
			Event.AddFieldString( binWriter, this.name_ );
			Event.AddFieldShort( binWriter, this.accessType_ );
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			this.node_ 		 = Event.GetFieldInt( binReader );
			this.name_ 	 = Event.GetFieldString( binReader );
			this.accessType_   = Event.GetFieldShort( binReader );
		}
	}
}
