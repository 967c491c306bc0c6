/*
 * Carries no fields of its own beyond the request ID passed to the base event, and it overrides
 * neither AddFields nor GetFields, so only its type identity sets it apart.
 */
using System;
using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A SetValueReply event answers a SetValueRequest.
	internal class SetValueReply : BaseEvent
	{
		public const short TYPE_ID = 234;
		
		public SetValueReply() : base() {
		}
		
		public SetValueReply( int requestID ) : base( requestID ) {	
		}

		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_SetValueReply_; }
		}
	}
}
