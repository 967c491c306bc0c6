/*
 * Has no payload of its own and overrides neither AddFields nor GetFields, so its serialized form
 * is whatever the base event writes for the request ID.
 */
using System;
using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	///	A GetSysInfoRequest event ...
	internal class GetSysInfoRequest : BaseEvent
	{
		public const short TYPE_ID = 242;

		public GetSysInfoRequest() : base() {
		}
		
		public GetSysInfoRequest( int requestID ) : base( requestID ) {	
		}

		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_GetSysInfoRequest_; }
		}
	}
}
