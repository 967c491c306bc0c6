using System;
using Net = System.Net;
using IO = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	/// <summary>
	/// Signals player that route event is issended.
	/// </summary>
	internal class RouteRequest : BaseEvent
	{
		/// <summary>
		/// Type id 227.
		/// </summary>
		public const short TYPE_ID = 227;
		
		/// <summary>
		/// True adds the route; false is sent as the same message with the flag cleared.
		/// </summary>
		private 	bool 		addRoute_ 	= false; // bool 		addRoute 	(IN)
		private 	int		fromNode_ 	= 0; 	// int 		fromNode 	(IN)
		private 	string	eventOut_	= null; // string	eventOut	(IN)
		private 	int		toNode_ 	= 0; 	// int 		toNode 	(IN)
		private 	string	eventIn_	= null; // string	eventIn	(IN)

		public RouteRequest() : base() {
		}
		
		public RouteRequest( int requestID, bool addRoute, int fromNode, string eventOut, int toNode, string eventIn ) : base( requestID ) {
			this.addRoute_ 	= addRoute;
			this.fromNode_ 	= fromNode;
			this.eventOut_ 	= eventOut;
			this.toNode_ 	= toNode;
			this.eventIn_	= eventIn;
		}

		/// <summary>
		/// Getter and Setter for AddRoute // bool 		addRoute 	(IN)
		/// </summary>
		public bool AddRoute { 
			get { return this.addRoute_;  }
			set { this.addRoute_ = value; }
		}

	    	/// <summary>
	    	/// Getter and Setter for FromNode // int 		fromNode 	(IN)
	    	/// </summary>
		public int FromNode { 
			get { return this.fromNode_;  }
			set { this.fromNode_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for EventOut // string	eventOut	(IN)
		/// </summary>
		public string EventOut { 
			get { return this.eventOut_;  }
			set { this.eventOut_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for ToNode // int 		toNode 	(IN)
		/// </summary>
		public int ToNode { 
			get { return this.toNode_;  }
			set { this.toNode_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for EventIn // string	eventIn	(IN)
		/// </summary>
		public string EventIn { 
			get { return this.eventIn_;  }
			set { this.eventIn_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_RouteRequest_; }
		}
		
		/// <summary>
		/// Order is flag, source node, eventOut, target node, eventIn; GetFields must read in the
		/// same order.
		/// </summary>
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );

			Event.AddFieldBool( binWriter, this.addRoute_ );
			Event.AddFieldInt( binWriter, this.fromNode_ );
			Event.AddFieldString( binWriter, this.eventOut_ );
			Event.AddFieldInt( binWriter, this.toNode_ );
			Event.AddFieldString( binWriter, this.eventIn_ );
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
	
			this.addRoute_ 	  = Event.GetFieldBool( binReader );
			this.fromNode_ 	  = Event.GetFieldInt( binReader );
			this.eventOut_ 	  = Event.GetFieldString( binReader );
			this.toNode_ 	  = Event.GetFieldInt( binReader );
			this.eventIn_  	  = Event.GetFieldString( binReader );
		}
	}
}
