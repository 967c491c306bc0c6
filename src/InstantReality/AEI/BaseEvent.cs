/*
 * Defines the base AEI wire message and holds the table of event types for every AEI message
 * class. The message adds a request ID after the Hermes base fields. Subclasses call
 * base.AddFields and base.GetFields first, so on the wire the request ID always precedes their own
 * fields. The static EventType fields are built when this class is initialized, and each
 * subclass's Type property returns its own entry from them.
 */
using Hermes;
using System.IO;

namespace InstantReality.AEI {

    internal class BaseEvent : Hermes.Event {
	/// <summary>
	/// Wire type code. It must not clash with the subclasses' codes, 224 to 245.
	/// </summary>
	public const short TYPE_ID = 223;

	/// <summary>
	/// Stays 0 for events made with the parameterless constructor until GetFields reads it; Client
	/// matches replies to waiting callers by this value.
	/// </summary>
	int requestID_ = 0;
	public int RequestID {
	    get { return requestID_; }
	    set { requestID_ = value; }
	}

	public static short ID {
	    get{return TYPE_ID;}
	}

	/// <summary>
	/// Each subclass overrides this to return its own entry from the table below instead.
	/// </summary>
	public override Hermes.EventType Type {
	    get{return type_BaseEvent_;}
	}

	public BaseEvent () {}

	public BaseEvent (int requestID) {
	    requestID_ = requestID;
	}

	/// <summary>
	/// Writes the Hermes base fields, then the request ID as an int; GetFields must read them in
	/// the same order, and subclass fields follow after.
	/// </summary>
	protected override void AddFields (BinaryWriter binWriter) {
	    base.AddFields(binWriter);

	    AddFieldInt(binWriter, requestID_);
	}

	/// <summary>
	/// Reads back what AddFields wrote, in the same order, so a change to one needs the matching
	/// change to the other.
	/// </summary>
	protected override void GetFields (BinaryReader binReader) {
	    base.GetFields(binReader);

	    requestID_ = GetFieldInt (binReader);
	}
	
	/// <summary>
	/// Each entry pairs a qualified name, the class's TYPE_ID and its CLR type; a new message class
	/// needs its own entry here and a Type override returning it.
	/// </summary>
	public static EventType type_BaseEvent_ = new EventType("AEI::BaseEvent",TYPE_ID,typeof(BaseEvent));	
	public static EventType type_RegisterNodeRequest_ = new EventType("AEI::RegisterNodeRequest",RegisterNodeRequest.TYPE_ID,typeof(RegisterNodeRequest));	
	public static EventType type_RegisterNodeReply_ = new EventType("AEI::RegisterNodeReply",RegisterNodeReply.TYPE_ID,typeof(RegisterNodeReply));	
	public static EventType type_HandleEvent_ = new EventType("AEI::HandleEvent",HandleEvent.TYPE_ID,typeof(HandleEvent));	
	public static EventType type_RouteRequest_ = new EventType("AEI::RouteRequest",RouteRequest.TYPE_ID,typeof(RouteRequest));	
	public static EventType type_StatusReply_ = new EventType("AEI::StatusReply",StatusReply.TYPE_ID,typeof(StatusReply));	
	public static EventType type_RegisterFieldRequest_ = new EventType("AEI::RegisterFieldRequest",RegisterFieldRequest.TYPE_ID,typeof(RegisterFieldRequest));	
	public static EventType type_RegisterFieldReply_ = new EventType("AEI::RegisterFieldReply",RegisterFieldReply.TYPE_ID,typeof(RegisterFieldReply));	
	public static EventType type_GetSizeRequest_ = new EventType("AEI::GetSizeRequest",GetSizeRequest.TYPE_ID,typeof(GetSizeRequest));	
	public static EventType type_GetSizeReply_ = new EventType("AEI::GetSizeReply",GetSizeReply.TYPE_ID,typeof(GetSizeReply));	
	public static EventType type_SetValueRequest_ = new EventType("AEI::SetValueRequest",SetValueRequest.TYPE_ID,typeof(SetValueRequest));	
	public static EventType type_SetValueReply_ = new EventType("AEI::SetValueReply",SetValueReply.TYPE_ID,typeof(SetValueReply));	
	public static EventType type_GetValueRequest_ = new EventType("AEI::GetValueRequest",GetValueRequest.TYPE_ID,typeof(GetValueRequest));	
	public static EventType type_GetValueReply_ = new EventType("AEI::GetValueReply",GetValueReply.TYPE_ID,typeof(GetValueReply));	
	public static EventType type_CreateVrmlFromStringRequest_ = new EventType("AEI::CreateVrmlFromStringRequest",CreateVrmlFromStringRequest.TYPE_ID,typeof(CreateVrmlFromStringRequest));	
	public static EventType type_CreateVrmlFromUrlRequest_ = new EventType("AEI::CreateVrmlFromUrlRequest",CreateVrmlFromUrlRequest.TYPE_ID,typeof(CreateVrmlFromUrlRequest));	
	public static EventType type_ReplaceWorldEvent_ = new EventType("AEI::ReplaceWorldEvent",ReplaceWorldEvent.TYPE_ID,typeof(ReplaceWorldEvent));	
	public static EventType type_LoadUrlRequest_ = new EventType("AEI::LoadUrlRequest",LoadUrlRequest.TYPE_ID,typeof(LoadUrlRequest));	
	public static EventType type_SetDescriptionEvent_ = new EventType("AEI::SetDescriptionEvent",SetDescriptionEvent.TYPE_ID,typeof(SetDescriptionEvent));	
	public static EventType type_GetSysInfoRequest_ = new EventType("AEI::GetSysInfoRequest",GetSysInfoRequest.TYPE_ID,typeof(GetSysInfoRequest));	
	public static EventType type_GetSysInfoReply_ = new EventType("AEI::GetSysInfoReply",GetSysInfoReply.TYPE_ID,typeof(GetSysInfoReply));	
	public static EventType type_OutSlotChangedEvent_ = new EventType("AEI::OutSlotChangedEvent",OutSlotChangedEvent.TYPE_ID,typeof(OutSlotChangedEvent));	
	public static EventType type_BrowserEvent_ = new EventType("AEI::BrowserEvent",BrowserEvent.TYPE_ID,typeof(BrowserEvent));
    }
}
