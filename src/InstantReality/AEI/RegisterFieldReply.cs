/*
 * Carries the result of registering a field: an integer handle, a name, an access type and a data
 * type string. On the wire the order is handle, data type, name, access type. That order differs
 * from the order in which the fields are declared, so AddFields and GetFields must always be
 * changed together. The four access constants name the values 1 to 4.
 */
using System;

using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A RegisterFieldReply event is send for successfully registered field
	internal class RegisterFieldReply : BaseEvent
	{
		public const short TYPE_ID = 230;
		/// <summary>
		/// The access codes run from 1 to 4 and none is 0. A reply built with the parameterless
		/// constructor and never read therefore holds an accessType that matches no constant.
		/// </summary>
		public const short	INPUT_ONLY		= 1;
		public const short	INITIALIZE_ONLY	= 2;
		public const short	INPUT_OUTPUT	= 3;
		public const short	OUTPUT_ONLY		= 4;
		private 	int 		handle_; // int 	 		handle  
		private 	string 	name_; 	// string 		name    
		private 	short 	accessType_; // short 	accessType    
		private 	string 	dataType_; // string 	dataType    
		
		public RegisterFieldReply() : base() {
		}
		
		public RegisterFieldReply( int requestID ) : base( requestID ) {	
		}

	    
		// int 	 	handle  
		public int Handle { 
			get { return this.handle_;  }
			set { this.handle_ = value; }
		}
	    
		// string 		name    
		public string Name { 
			get { return this.name_;  }
			set { this.name_ = value; }
		}
	    
		// short 	accessType    
		public short AccessType { 
			get { return this.accessType_;  }
			set { this.accessType_ = value; }
		}
	    
		// string 	dataType    
		public string DataType { 
			get { return this.dataType_;  }
			set { this.dataType_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_RegisterFieldReply_; }
		}
		
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );

			Event.AddFieldInt( binWriter, this.handle_ );
			Event.AddFieldString( binWriter, this.dataType_ );
			Event.AddFieldString( binWriter, this.name_ );
			Event.AddFieldShort( binWriter, this.accessType_ );
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
	
			this.handle_ 	 	= Event.GetFieldInt( binReader );
			this.dataType_ 	 = Event.GetFieldString( binReader );
			this.name_ 	 	= Event.GetFieldString( binReader );
			this.accessType_ 	 = Event.GetFieldShort( binReader );
		}
	}
}
