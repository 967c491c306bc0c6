/*
 * Carries a list of integer node values, serialized as a count followed by each integer, after the
 * base event's fields. A null array is written as count zero, and any zero count reads back as
 * null. A negative count throws InvalidDataException.
 */
using System;
using System.Collections.Generic;

using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A ReplaceWorldEvent event ...
	internal class ReplaceWorldEvent : BaseEvent
	{
		public const short TYPE_ID = 239;
		private 	int[]	nodes_	= null; // int 	nodes[]	[] (IN)
		
		public ReplaceWorldEvent() : base() {
		}
		
		public ReplaceWorldEvent( int requestID, int[] nodes ) : base( requestID ) {
			this.nodes_	= nodes;	
		}

	    
		/// <summary>
		/// Getter and Setter for Nodes // int nodes[]	[] (IN)
		/// </summary>
		public int[] Nodes { 
			get { return this.nodes_;  }
			set { this.nodes_ = value; }
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_ReplaceWorldEvent_; }
		}
		
		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			// Writing zero for a null array keeps the count present, so the reader always has a
			// length to read.
			if( this.nodes_ == null ) {
				Event.AddFieldInt( binWriter, 0 );
			} else {
				Event.AddFieldInt( binWriter, this.nodes_.Length );
				for (int i=0, max=this.nodes_.Length; i < max; i++) {
					Event.AddFieldInt( binWriter, this.nodes_[i] );
				}
			}
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			int length = Event.GetFieldInt( binReader );
			
			if( length < 0 ) {
				throw new IO.InvalidDataException( "Invalid node count: " + length );
			}
			
			// For example, count 3 followed by 7, 8 and 9 gives nodes {7, 8, 9}, while count 0
			// gives null rather than an empty array.
			if( length == 0 ) {
				this.nodes_ = null;
			} else {
				List<int> nodes = new List<int>();
				for( int i=0; i < length; i++ ) {
					nodes.Add( Event.GetFieldInt( binReader ) );
				}
				this.nodes_ = nodes.ToArray();
			}
		}
	}
}
