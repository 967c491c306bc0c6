/*
 * Carries a node handle and a node type string. They are written in that order after the base
 * event's fields and read back the same way.
 */
using System;

using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A RegisterNodeReply event is send for successfully registered node.
	internal class RegisterNodeReply : BaseEvent
	{
		public const short TYPE_ID = 225;
		private 	int		handle_; 	// int 		handle  
		private 	string 	nodeType_;	// string 	nodeType 
		
		public RegisterNodeReply() : base() {
		}
		
		/// <summary>
		/// Takes only the request ID; the handle and node type stay 0 and null until set through
		/// Handle and NodeType or filled by GetFields.
		/// </summary>
		public RegisterNodeReply( int requestID ) : base( requestID ) {	
		}

	    
		// int 			handle  
		public int Handle { 
			get { return this.handle_;  }
			set { this.handle_ = value; }
		}
	    
		// string 		nodeType    
		public string NodeType { 
			get { return this.nodeType_;  }
			set { this.nodeType_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_RegisterNodeReply_; }
		}
		
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );

			Event.AddFieldInt( binWriter, this.handle_ );
			Event.AddFieldString( binWriter, this.nodeType_ );
		}


		/// <summary>
		/// Reads the handle before the node type, mirroring AddFields.
		/// </summary>
		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
	
			this.handle_ 	 	= Event.GetFieldInt( binReader );
			this.nodeType_  	= Event.GetFieldString( binReader );
		}
	}
}
