/*
 * Carries a VRML source string as a request: the string is written after the base request ID and
 * read back in that same order.
 */
using System;
using Hermes;
using System.IO;

namespace InstantReality.AEI {

    internal class CreateVrmlFromStringRequest : BaseEvent {
	public const short TYPE_ID = 237;

	string vrmlString_ = null;
	public string VrmlString {
	    get { return vrmlString_; }
	    set { vrmlString_ = value; }
	}

	public static short ID {
	    get{return TYPE_ID;}
	}

	public override Hermes.EventType Type{
	    get{return BaseEvent.type_CreateVrmlFromStringRequest_;}
	}

	public CreateVrmlFromStringRequest () {}

	/// <summary>
	/// The request ID goes to BaseEvent, which serializes it ahead of the string.
	/// </summary>
	public CreateVrmlFromStringRequest (int requestID, string vrmlString) : base (requestID) {
	    vrmlString_ = vrmlString;
	}

	protected override void AddFields (BinaryWriter binWriter) {
	    base.AddFields(binWriter);

	    AddFieldString(binWriter, vrmlString_);
	}

	protected override void GetFields(BinaryReader binReader) {

	    base.GetFields(binReader);
	    vrmlString_ = GetFieldString (binReader);
	}
    }
}
