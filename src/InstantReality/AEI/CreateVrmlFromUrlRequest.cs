/*
 * Carries a request made of a list of URLs, a node value and an eventIn name, and converts it to
 * and from a binary stream. AddFields writes the base event's fields first, then a URL count
 * followed by each URL, then the node and the eventIn string. GetFields reads the same items in
 * the same order, so any change to one method must be made in the other. A null URL array and an
 * empty one are both written as count zero, and both read back as null.
 */
using System;
using System.Collections.Generic;

using Net = System.Net;
using IO = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A CreateVrmlFromUrlRequest event ...
	internal class CreateVrmlFromUrlRequest : BaseEvent
	{
		public const short TYPE_ID = 238;
		private 	string[]	url_		= null;
		private 	int 		node_ 		= 0; 	// int 		node	    
		private 	string 	eventIn_ 	= null; // string 	eventIn    
		
		public CreateVrmlFromUrlRequest() : base() {
		}
		
		public CreateVrmlFromUrlRequest( int requestID, string[] url, int node, string eventIn ) : base( requestID ) {		
			this.url_		= url;
			this.node_ 		= node;
			this.eventIn_ 	= eventIn;
		}

	    
		/// <summary>
		/// Getter and Setter for Url // string 		url 
		/// </summary>
		public string[] Url { 
			get { return this.url_;  }
			set { this.url_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for Node // int 		node	    
		/// </summary>
		public int Node { 
			get { return this.node_;  }
			set { this.node_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for EventIn // string 	eventIn    
		/// </summary>
		public string EventIn { 
			get { return this.eventIn_;  }
			set { this.eventIn_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_CreateVrmlFromUrlRequest_; }
		}
		
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			// A null array is still written as a count of zero, so the reader always finds a count
			// before the node field.
			if( this.url_ == null ) {
				Event.AddFieldInt( binWriter, 0 );
			} else {
				Event.AddFieldInt( binWriter, this.url_.Length );
				for (int i=0, max=this.url_.Length; i < max; i++) {
					Event.AddFieldString( binWriter, this.url_[i] );
				}
			}
			
			Event.AddFieldInt( binWriter, this.node_ );
			Event.AddFieldString( binWriter, this.eventIn_ );
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			int length = Event.GetFieldInt( binReader );
			
			// A negative count throws InvalidDataException before any URL is read; for example, -1
			// never reaches the loop.
			if( length < 0 ) {
				throw new IO.InvalidDataException( "Invalid url count: " + length );
			}
			
			// Zero gives null rather than an empty array, which matches how a null array is
			// written.
			if( length == 0 ) {
				this.url_ = null;
			} else {
				List<string> url = new List<string>();
				for( int i=0; i < length; i++ ) {
					url.Add( Event.GetFieldString( binReader ) );
				}
				this.url_ = url.ToArray();
			}
	
			this.node_ 	 = Event.GetFieldInt( binReader );
			this.eventIn_ 	 = Event.GetFieldString( binReader );
		}
	}
}
