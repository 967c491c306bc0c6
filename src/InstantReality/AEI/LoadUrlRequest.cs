/*
 * Carries two string lists, URLs and then parameters, each serialized as a count followed by its
 * strings. Both lists come after the base event's fields, and AddFields and GetFields must keep
 * the same order. Null arrays and empty arrays both go out as count zero and both come back as
 * null. A caller reading Url or Parameter must therefore check for null rather than for length
 * zero.
 */
using System;
using System.Collections.Generic;

using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A LoadUrlRequest event ...
	internal class LoadUrlRequest : BaseEvent
	{
		public const short TYPE_ID = 240;
		private 	string[]	url_ 		= null; // array<string> 	url
		private 	string[]	parameter_ 	= null; // array<string> 	parameter
    
		public LoadUrlRequest() : base() {
		}
		
		public LoadUrlRequest( int requestID, string[] url, string[] parameter ) : base( requestID ) {
			this.url_ 		= url;
			this.parameter_ 	= parameter;
		}

	    
		/// <summary>
		/// Getter and Setter for Url // array&lt;string&gt; 	url
		/// </summary>
		public string[] Url { 
			get { return this.url_;  }
			set { this.url_ = value; }
		}
	    
		/// <summary>
		/// Getter and Setter for Parameter // array&lt;string&gt; 	parameter
		/// </summary>
		public string[] Parameter { 
			get { return this.parameter_;  }
			set { this.parameter_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_LoadUrlRequest_; }
		}
		
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			// Writing zero for a null array keeps the parameter count at the position the reader
			// expects.
			if( this.url_ == null ) {
				Event.AddFieldInt( binWriter, 0 );
			} else {
				Event.AddFieldInt( binWriter, this.url_.Length );
				for (int i=0, max=this.url_.Length; i < max; i++) {
					Event.AddFieldString( binWriter, this.url_[i] );
				}
			}
			
			if( this.parameter_ == null ) {
				Event.AddFieldInt( binWriter, 0 );
			} else {
				Event.AddFieldInt( binWriter, this.parameter_.Length );
				for (int i=0, max=this.parameter_.Length; i < max; i++) {
					Event.AddFieldString( binWriter, this.parameter_[i] );
				}
			}
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			int urlLength = Event.GetFieldInt( binReader );
			int i;

			// A negative count throws InvalidDataException before any string is read; the
			// parameter count below gets the same check.
			if( urlLength < 0 ) {
				throw new IO.InvalidDataException( "Invalid url count: " + urlLength );
			}

			if( urlLength == 0 ) {
				this.url_ = null;
			} else {
				List<string> url = new List<string>();
				for( i=0; i < urlLength; i++ ) {
					url.Add( Event.GetFieldString( binReader ) );
				}
				this.url_ = url.ToArray();
			}
	
			// This count is read only after every URL string has been consumed. For example, a
			// stream with count 2, two URLs, then count 0 yields two URLs and a null Parameter.
			int parameterLength = Event.GetFieldInt( binReader );

			if( parameterLength < 0 ) {
				throw new IO.InvalidDataException( "Invalid parameter count: " + parameterLength );
			}

			if( parameterLength == 0 ) {
				this.parameter_ = null;
			} else {
				List<string> parameter = new List<string>();
				for( int j=0; j < parameterLength; j++ ) {
					parameter.Add( Event.GetFieldString( binReader ) );
				}
				this.parameter_ = parameter.ToArray();
			}
		}
	}
}
