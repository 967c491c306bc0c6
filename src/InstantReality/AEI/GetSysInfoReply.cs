using System;

using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A GetSysInfoReply event carries the system information.
	internal class GetSysInfoReply : BaseEvent
	{
		/// <summary>
		/// Type id 243 pairs with GetSysInfoRequest (242).
		/// </summary>
		public const short TYPE_ID = 243;
		private 	string 	name_ 		= null; // string name
		private 	string 	version_ 		= null; // string version
		private 	float 	currentSpeed_ 	= 0f; 	// float currentSpeed
		private 	float 	currentFrameRate_ = 0f; // float currentFrameRate
		private 	string 	worldURL_ 		= null; // string worldURL
		
		
		public GetSysInfoReply() : base() {
		}
		
		public GetSysInfoReply( int requestID, string name, string version, float currentSpeed, float currentFrameRate, string worldURL ) : base( requestID ) {
			this.name_ 			= name;
			this.version_ 		= version;
			this.currentSpeed_ 	= currentSpeed;
			this.currentFrameRate_ = currentFrameRate;
			this.worldURL_		= worldURL;		
		}

	    
		/// <summary>
		/// Getter and Setter for Name // string name
		/// </summary>
		public string Name { 
			get { return this.name_;  }
			set { this.name_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for Version // string version
		/// </summary>
		public string Version { 
			get { return this.version_;  }
			set { this.version_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for CurrentSpeed // float currentSpeed
		/// </summary>
		public float CurrentSpeed { 
			get { return this.currentSpeed_;  }
			set { this.currentSpeed_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for CurrentFrameRate // float currentFrameRate
		/// </summary>
		public float CurrentFrameRate { 
			get { return this.currentFrameRate_;  }
			set { this.currentFrameRate_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for WorldURL // string worldURL
		/// </summary>
		public string WorldURL { 
			get { return this.worldURL_;  }
			set { this.worldURL_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_GetSysInfoReply_; }
		}
		
		/// <summary>
		/// Field order is name, version, speed, frame rate, world URL; GetFields reads in the same
		/// order, so the two methods must change together.
		/// </summary>
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );

			Event.AddFieldString( binWriter, this.name_ );
			Event.AddFieldString( binWriter, this.version_ );
			// Speed and frame rate are written as floats between the strings, so moving them
			// shifts every later field.
			Event.AddFieldFloat( binWriter, this.currentSpeed_ );
			Event.AddFieldFloat( binWriter, this.currentFrameRate_ );
			Event.AddFieldString( binWriter, this.worldURL_ );
		}

		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
	
			this.name_ 	 = Event.GetFieldString( binReader );
			this.version_ 	 = Event.GetFieldString( binReader );
			this.currentSpeed_ 	 = Event.GetFieldFloat( binReader );
			this.currentFrameRate_ = Event.GetFieldFloat( binReader );
			this.worldURL_ 	 = Event.GetFieldString( binReader );
		}
	}
}
