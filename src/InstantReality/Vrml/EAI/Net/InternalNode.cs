/*
 * Holds the per-node state shared by Node wrappers: the browser, the node's handle and type name,
 * and caches of the field objects already looked up. GetEventIn and GetEventOut first check their
 * cache. On a miss they register the field with the browser, map the reply's type name through a
 * static table to a BaseField constant, and build the matching EventIn or EventOut class for that
 * handle. Results are cached under the requested name and, for input-output fields, also under the
 * paired alias. Both lookups are synchronized on the instance, and a disposed browser is reported
 * as InvalidNodeException.
 */
using System;
using System.Collections;
using Vrml.EAI;
using Vrml.EAI.Field;
using DataType = Vrml.EAI.Field.BaseField;

namespace InstantReality.Vrml.EAI.Net {
// class InternalNode
internal sealed class InternalNode {
    internal InternalNode(Browser browser, int handle, String type) {
	browser_ = browser;
	handle_ = handle;
	type_ = type;
    }

    /// <summary>
    /// Synchronized locks on this instance, so concurrent lookups on one node cannot both miss the
    /// cache and register the same field twice, or race on creating the Hashtable.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    internal EventIn GetEventIn(String name) {
	InstantReality.AEI.RegisterFieldReply reply;
	EventIn res;
	try {
	    // The cache is created on the first successful lookup, so null here just means nothing has
	    // been cached yet.
	    if (eventInCache_!=null) {
		res = (EventIn)eventInCache_[name];
		if (res!=null) { return res; }
	    }
	    // A cache miss costs a round trip: the browser registers the field and returns a handle, a
	    // type name and an access type.
	    reply = browser_.RegisterField(handle_, name,
					   InstantReality.AEI.RegisterFieldRequest.EVENTIN);
	    // Handle 0 in the reply means the node has no such event-in.
	    if (reply.Handle==0) {
		throw new InvalidEventInException
		    ("Node of type \""+type_+"\" does not have an EventIn \""
		     +name+"\"");
	    }
	    // Hashtable indexing gives null for an unknown key, so a type name missing from typeMap_
	    // is reported here; the default branch below covers a mapped constant that has no case.
	    Object typeIdentifier = typeMap_[reply.DataType];
	    if (typeIdentifier==null) {
		throw new InvalidEventInException
		    ("Unknown field type \""+reply.DataType+'"');
	    }
	    // The boxed constant is unboxed to int to match the case labels. Each case pairs a field
	    // type with its event-in wrapper, which gets the field's own handle, not the node's.
	    switch ((int)typeIdentifier) {
	    case DataType.SFBool:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFBool
		    (browser_, reply.Handle);
		break;
	    case DataType.SFColor:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFColor
		    (browser_, reply.Handle);
		break;
	    case DataType.SFFloat:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFFloat
		    (browser_, reply.Handle);
		break;
	    case DataType.SFImage:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFImage
		    (browser_, reply.Handle);
		break;
	    case DataType.SFInt32:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFInt32
		    (browser_, reply.Handle);
		break;
	    case DataType.SFNode:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFNode
		    (browser_, reply.Handle);
		break;
	    case DataType.SFRotation:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFRotation
		    (browser_, reply.Handle);
		break;
	    case DataType.SFString:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFString
		    (browser_, reply.Handle);
		break;
	    case DataType.SFTime:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFTime
		    (browser_, reply.Handle);
		break;
	    case DataType.SFVec2f:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFVec2f
		    (browser_, reply.Handle);
		break;
	    case DataType.SFVec3f:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInSFVec3f
		    (browser_, reply.Handle);
		break;
	    case DataType.MFColor:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInMFColor
		    (browser_, reply.Handle);
		break;
	    case DataType.MFFloat:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInMFFloat
		    (browser_, reply.Handle);
		break;
	    case DataType.MFInt32:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInMFInt32
		    (browser_, reply.Handle);
		break;
	    case DataType.MFNode:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInMFNode
		    (browser_, reply.Handle);
		break;
	    case DataType.MFRotation:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInMFRotation
		    (browser_, reply.Handle);
		break;
	    case DataType.MFString:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInMFString
		    (browser_, reply.Handle);
		break;
	    case DataType.MFTime:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInMFTime
		    (browser_, reply.Handle);
		break;
	    case DataType.MFVec2f:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInMFVec2f
		    (browser_, reply.Handle);
		break;
	    case DataType.MFVec3f:
		res = new InstantReality.Vrml.EAI.Net.Field.EventInMFVec3f
		    (browser_, reply.Handle);
		break;
	    default:
		throw new InvalidEventInException
		    ("Unknown field type \""+reply.DataType+'"');
	    }
	    if (eventInCache_==null) {
		eventInCache_ = new Hashtable();
	    }
	    eventInCache_[name] = res;
	    // An input-output field answers to both spellings, so the same object is also cached under
	    // the alias: "set_scale" also fills "scale", and "scale" also fills "set_scale".
	    if (reply.AccessType==InstantReality.AEI.RegisterFieldReply.INPUT_OUTPUT) {
		if (name.StartsWith("set_")) {
		    // Substring(4) drops the four characters of "set_".
		    eventInCache_[name.Substring(4)] = res;
		} else {
		    eventInCache_["set_"+name] = res;
		}
	    }
	    return res;
	} catch (ObjectDisposedException) {
	    throw new InvalidNodeException("Browser object already destroyed");
	}
    }

    /// <summary>
    /// Mirrors GetEventIn with the event-out wrappers and its own cache. It is synchronized on the
    /// same instance, so an event-in lookup and an event-out lookup on one node also run one at a
    /// time.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    internal EventOut GetEventOut(String name) {
	InstantReality.AEI.RegisterFieldReply reply;
	EventOut res;
	try {
	    if (eventOutCache_!=null) {
		res = (EventOut)eventOutCache_[name];
		if (res!=null) { return res; }
	    }
	    reply = browser_.RegisterField(handle_, name,
					   InstantReality.AEI.RegisterFieldRequest.EVENTOUT);
	    if (reply.Handle==0) {
		throw new InvalidEventOutException
		    ("Node of type \""+type_+"\" does not have an EventOut \""
		     +name+"\"");
	    }
	    Object typeIdentifier = typeMap_[reply.DataType];
	    if (typeIdentifier==null) {
		throw new InvalidEventOutException
		    ("Unknown field type \""+reply.DataType+'"');
	    }
	    switch ((int)typeIdentifier) {
	    case DataType.SFBool:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFBool
		    (browser_, reply.Handle);
		break;
	    case DataType.SFColor:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFColor
		    (browser_, reply.Handle);
		break;
	    case DataType.SFFloat:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFFloat
		    (browser_, reply.Handle);
		break;
	    case DataType.SFImage:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFImage
		    (browser_, reply.Handle);
		break;
	    case DataType.SFInt32:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFInt32
		    (browser_, reply.Handle);
		break;
	    case DataType.SFNode:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFNode
		    (browser_, reply.Handle);
		break;
	    case DataType.SFRotation:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFRotation
		    (browser_, reply.Handle);
		break;
	    case DataType.SFString:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFString
		    (browser_, reply.Handle);
		break;
	    case DataType.SFTime:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFTime
		    (browser_, reply.Handle);
		break;
	    case DataType.SFVec2f:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFVec2f
		    (browser_, reply.Handle);
		break;
	    case DataType.SFVec3f:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutSFVec3f
		    (browser_, reply.Handle);
		break;
	    case DataType.MFColor:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutMFColor
		    (browser_, reply.Handle);
		break;
	    case DataType.MFFloat:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutMFFloat
		    (browser_, reply.Handle);
		break;
	    case DataType.MFInt32:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutMFInt32
		    (browser_, reply.Handle);
		break;
	    case DataType.MFNode:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutMFNode
		    (browser_, reply.Handle);
		break;
	    case DataType.MFRotation:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutMFRotation
		    (browser_, reply.Handle);
		break;
	    case DataType.MFString:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutMFString
		    (browser_, reply.Handle);
		break;
	    case DataType.MFTime:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutMFTime
		    (browser_, reply.Handle);
		break;
	    case DataType.MFVec2f:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutMFVec2f
		    (browser_, reply.Handle);
		break;
	    case DataType.MFVec3f:
		res = new InstantReality.Vrml.EAI.Net.Field.EventOutMFVec3f
		    (browser_, reply.Handle);
		break;
	    default:
		throw new InvalidEventOutException
		    ("Unknown field type \""+reply.DataType+'"');
	    }
	    if (eventOutCache_==null) {
		eventOutCache_ = new Hashtable();
	    }
	    eventOutCache_[name] = res;
	    // Input-output aliases here use the "_changed" suffix: "scale_changed" also fills "scale",
	    // and "scale" also fills "scale_changed".
	    if (reply.AccessType==InstantReality.AEI.RegisterFieldReply.INPUT_OUTPUT) {
		if (name.EndsWith("_changed")) {
		    // Length-8 strips the eight characters of "_changed"; "scale_changed" has 13
		    // characters, so this keeps the first 5, "scale".
		    eventOutCache_[name.Substring(0,name.Length-8)] = res;
		} else {
		    eventOutCache_[name+"_changed"] = res;
		}
	    }
	    return res;
	} catch (ObjectDisposedException) {
	    throw new InvalidNodeException("Browser object already destroyed");
	}
    }

    // Type Constructor
    static InternalNode() {
	typeMap_ = new Hashtable();
	typeMap_["SFBool"] = DataType.SFBool;
	typeMap_["SFColor"] = DataType.SFColor;
	typeMap_["SFFloat"] = DataType.SFFloat;
	typeMap_["SFImage"] = DataType.SFImage;
	typeMap_["SFInt32"] = DataType.SFInt32;
	typeMap_["SFNode"] = DataType.SFNode;
	typeMap_["SFRotation"] = DataType.SFRotation;
	typeMap_["SFString"] = DataType.SFString;
	typeMap_["SFTime"] = DataType.SFTime;
	typeMap_["SFVec2f"] = DataType.SFVec2f;
	typeMap_["SFVec3f"] = DataType.SFVec3f;
	typeMap_["MFColor"] = DataType.MFColor;
	typeMap_["MFFloat"] = DataType.MFFloat;
	typeMap_["MFInt32"] = DataType.MFInt32;
	typeMap_["MFNode"] = DataType.MFNode;
	typeMap_["MFRotation"] = DataType.MFRotation;
	typeMap_["MFString"] = DataType.MFString;
	typeMap_["MFTime"] = DataType.MFTime;
	typeMap_["MFVec2f"] = DataType.MFVec2f;
	typeMap_["MFVec3f"] = DataType.MFVec3f;
    }

    internal long refCounter_ = 1;
    internal Browser browser_ = null;
    internal int handle_ = 0;
    internal string type_ = null;
    /// <summary>
    /// Keyed by field name, including the alias names added for input-output fields; null until the
    /// first lookup.
    /// </summary>
    private Hashtable eventInCache_ = null;
    private Hashtable eventOutCache_ = null;
    /// <summary>
    /// Maps field type names from registration replies to the boxed BaseField int constants.
    /// </summary>
    private static Hashtable typeMap_;
}
}
