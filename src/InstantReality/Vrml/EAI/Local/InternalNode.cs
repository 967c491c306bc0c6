/*
 * Owns a native node handle tied to one browser, and creates, caches and finally disposes the
 * typed event wrappers for that node's fields. GetEventIn and GetEventOut look a name up in a
 * per-direction hashtable. On a miss they ask the native library for the field, choose a wrapper
 * class from the returned type code, and cache the result. Input/output fields are also cached
 * under their alternate set_ or _changed spelling. Dispose disposes every cached wrapper before
 * releasing the native node, so wrappers handed out earlier throw on later use. Both lookup
 * methods are synchronized on the instance.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local
{
    /// <summary>
    /// An implementation based InternalNode to the EAI.
    /// </summary>
	internal sealed class InternalNode : IDisposable
	{
        #region Fields

        /// <summary>
        /// Native node handle. It is set to zero once released, and Type, GetEventIn and
        /// GetEventOut test for that. EventInMFNode reads it to pass nodes to native fields, and
        /// Node compares it for equality and hashing.
        /// </summary>
        internal IntPtr node_;
        /// <summary>
        /// Starts at 1. No member of this class reads or changes it.
        /// </summary>
        internal long refCounter_ = 1;
        /// <summary>
        /// Owning browser. EventInMFNode compares it to reject nodes from another browser, and
        /// Node.Dispose calls its ReleaseNode. It is cleared on an explicit Dispose.
        /// </summary>
        internal Browser browser_ = null;
        /// <summary>
        /// Type name, fetched from native code on first use of Type and then reused.
        /// </summary>
        internal string type_ = null;
        /// <summary>
        /// Access-type code for a field that is both readable and writable. Only such fields get
        /// the extra alias cache entry.
        /// </summary>
        private const int INPUT_OUTPUT = 3; // fieldType
        /// <summary>
        /// Maps event-in names to wrappers. It is created lazily on the first miss, and one wrapper
        /// can sit under two keys.
        /// </summary>
        private Hashtable eventInCache_ = null;
        private Hashtable eventOutCache_ = null;

        #endregion

        #region Constructor

        internal InternalNode(Browser browser, IntPtr node)
		{
			browser_     = browser;
			node_        = node;
		}

        #endregion

        #region Properties

        public string Type
        {
            get
            {
                if (node_ == IntPtr.Zero)
                {
                    throw new global::Vrml.EAI.InvalidNodeException();
                }

                if (type_ == null)
                {
                    // The native string is copied into a managed string first and only then freed.
                    // Freeing before PtrToStringUni would read released memory.
                    IntPtr pointer = internal_GetType(node_);
                    type_ = Marshal.PtrToStringUni(pointer);
                    internal_Free(pointer);
                }

                return type_;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Dispose
        /// </summary>
        ~InternalNode()
        {
            // On the finalizer path only the native handle is released. The caches and the other
            // managed fields are left alone.
            Dispose(false);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // With cleanup already done, finalization is suppressed so the native release does not
            // run a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls harmless: after the first call node_ is zero
            // and nothing further runs.
            if (node_ != IntPtr.Zero)
            {
                if (disposing)
                {
                    if (eventInCache_ != null)
                    {
                        // Every cached wrapper is cast to IDisposable. A wrapper stored under two
                        // names is disposed once per key.
                        foreach (DictionaryEntry entry in eventInCache_)
                        {
                            ((IDisposable)entry.Value).Dispose();
                        }
                        eventInCache_.Clear();
                        eventInCache_ = null;
                    }
                    if (eventOutCache_ != null)
                    {
                        foreach (DictionaryEntry entry in eventOutCache_)
                        {
                            ((IDisposable)entry.Value).Dispose();
                        }
                        eventOutCache_.Clear();
                        eventOutCache_ = null;
                    }

                    browser_     = null;
                    type_        = null;
                }
                
                // The native release runs on both the explicit and the finalizer path, and it
                // always precedes zeroing the handle.
                internal_Dispose(node_);
                node_        = IntPtr.Zero;
            }
        }

        /// <summary>
        /// GetEventIn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal global::Vrml.EAI.Field.EventIn GetEventIn(string name)
        {
            if (node_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.InvalidNodeException();
            }

            // Rejecting null here means the hashtable lookup and the set_ string handling below
            // never see null.
            if (name == null)
            {
                throw new NullReferenceException("name");
            }

            // Try to get it from the cache...
            global::Vrml.EAI.Field.EventIn eventIn;
            if (eventInCache_ != null)
            {
                // Hashtable returns null for a missing key, which falls through to the native
                // lookup.
                eventIn = (global::Vrml.EAI.Field.EventIn)eventInCache_[name];
                if (eventIn != null)
                {
                    return eventIn;
                }
            }

            int eventInType, accessType;
            // The native call returns the field handle along with its type code and access type. A
            // zero handle means the node has no such event-in.
            IntPtr field = internal_GetEventIn(node_, name, out eventInType, out accessType);
            if (field == IntPtr.Zero)
            {
                // Building this message reads Type, which may itself call the native library the
                // first time.
                throw new InvalidEventInException("Node of type \"" + Type + "\" does not have an EventIn \"" + name + "\"");
            }

            // The type code chooses the wrapper class. An unknown code throws before anything is
            // cached, so a later lookup will ask the native library again.
            switch(eventInType)
            {
                case (int)Browser.FieldTypes.SFBool:
                    eventIn = new Field.EventInSFBool(this, field);
                    break;
                case (int)Browser.FieldTypes.SFColor:
                    eventIn = new Field.EventInSFColor(this, field);
                    break;
                case (int)Browser.FieldTypes.SFFloat:
                    eventIn = new Field.EventInSFFloat(this, field);
                    break;
                case (int)Browser.FieldTypes.SFImage:
                    eventIn = new Field.EventInSFImage(this, field);
                    break;
                case (int)Browser.FieldTypes.SFInt32:
                    eventIn = new Field.EventInSFInt32(this, field);
                    break;
                case (int)Browser.FieldTypes.SFNode:
                    eventIn = new Field.EventInSFNode(this, field);
                    break;
                case (int)Browser.FieldTypes.SFRotation:
                    eventIn = new Field.EventInSFRotation(this, field);
                    break;
                case (int)Browser.FieldTypes.SFString:
                    eventIn = new Field.EventInSFString(this, field);
                    break;
                case (int)Browser.FieldTypes.SFTime:
                    eventIn = new Field.EventInSFTime(this, field);
                    break;
                case (int)Browser.FieldTypes.SFVec2f:
                    eventIn = new Field.EventInSFVec2f(this, field);
                    break;
                case (int)Browser.FieldTypes.SFVec3f:
                    eventIn = new Field.EventInSFVec3f(this, field);
                    break;
                case (int)Browser.FieldTypes.MFColor:
                    eventIn = new Field.EventInMFColor(this, field);
                    break;
                case (int)Browser.FieldTypes.MFFloat:
                    eventIn = new Field.EventInMFFloat(this, field);
                    break;
                case (int)Browser.FieldTypes.MFInt32:
                    eventIn = new Field.EventInMFInt32(this, field);
                    break;
                case (int)Browser.FieldTypes.MFNode:
                    eventIn = new Field.EventInMFNode(this, field);
                    break;
                case (int)Browser.FieldTypes.MFRotation:
                    eventIn = new Field.EventInMFRotation(this, field);
                    break;
                case (int)Browser.FieldTypes.MFString:
                    eventIn = new Field.EventInMFString(this, field);
                    break;
                case (int)Browser.FieldTypes.MFTime:
                    eventIn = new Field.EventInMFTime(this, field);
                    break;
                case (int)Browser.FieldTypes.MFVec2f:
                    eventIn = new Field.EventInMFVec2f(this, field);
                    break;
                case (int)Browser.FieldTypes.MFVec3f:
                    eventIn = new Field.EventInMFVec3f(this, field);
                    break;
                default:
                    throw new InvalidEventInException("Unknown field type \"" + eventInType + "\"");
            }

            // Enter it in the cache...
            if (eventInCache_ == null)
            {
                eventInCache_ = new Hashtable();
            }
            // The wrapper is cached under the exact name the caller passed.
            eventInCache_[name] = eventIn;

            // Add a set_ and no set_ version if it's an exposedField...
            if (accessType == INPUT_OUTPUT)
            {
                // For input/output fields both spellings share one wrapper. "set_translation" is
                // also stored as "translation" by dropping the four characters of "set_", and
                // "translation" is also stored as "set_translation".
                if (name.StartsWith("set_"))
                {
                    eventInCache_[name.Substring(4)] = eventIn;
                }
                else
                {
                    eventInCache_["set_" + name] = eventIn;
                }
            }
            return eventIn;
        }

        /// <summary>
        /// GetEventOut
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal global::Vrml.EAI.Field.EventOut GetEventOut(string name)
        {
            // Event-outs follow the same path as GetEventIn, but use their own cache, so one name
            // can map to both an event-in and an event-out wrapper.
            if (node_ == IntPtr.Zero)
            {
                throw new global::Vrml.EAI.InvalidNodeException();
            }

            if (name == null)
            {
                throw new NullReferenceException("name");
            }

            // Try to get it from the cache...
            global::Vrml.EAI.Field.EventOut eventOut;
            if (eventOutCache_ != null)
            {
                // A missing key returns null, which falls through to the native lookup.
                eventOut = (global::Vrml.EAI.Field.EventOut)eventOutCache_[name];
                if (eventOut != null)
                {
                    return eventOut;
                }
            }

            int eventOutType, accessType;
            // A zero handle means the node has no event-out of that name.
            IntPtr field = internal_GetEventOut(node_, name, out eventOutType, out accessType);
            if (field == IntPtr.Zero)
            {
                throw new InvalidEventOutException("Node of type \"" + Type + "\" does not have an EventOut \"" + name + "\"");
            }

            // An unknown type code throws, and nothing is cached for that name.
            switch(eventOutType)
            {
                case (int)Browser.FieldTypes.SFBool:
                    eventOut = new Field.EventOutSFBool(this, field);
                    break;
                case (int)Browser.FieldTypes.SFColor:
                    eventOut = new Field.EventOutSFColor(this, field);
                    break;
                case (int)Browser.FieldTypes.SFFloat:
                    eventOut = new Field.EventOutSFFloat(this, field);
                    break;
                case (int)Browser.FieldTypes.SFImage:
                    eventOut = new Field.EventOutSFImage(this, field);
                    break;
                case (int)Browser.FieldTypes.SFInt32:
                    eventOut = new Field.EventOutSFInt32(this, field);
                    break;
                case (int)Browser.FieldTypes.SFNode:
                    eventOut = new Field.EventOutSFNode(this, field);
                    break;
                case (int)Browser.FieldTypes.SFRotation:
                    eventOut = new Field.EventOutSFRotation(this, field);
                    break;
                case (int)Browser.FieldTypes.SFString:
                    eventOut = new Field.EventOutSFString(this, field);
                    break;
                case (int)Browser.FieldTypes.SFTime:
                    eventOut = new Field.EventOutSFTime(this, field);
                    break;
                case (int)Browser.FieldTypes.SFVec2f:
                    eventOut = new Field.EventOutSFVec2f(this, field);
                    break;
                case (int)Browser.FieldTypes.SFVec3f:
                    eventOut = new Field.EventOutSFVec3f(this, field);
                    break;
                case (int)Browser.FieldTypes.MFColor:
                    eventOut = new Field.EventOutMFColor(this, field);
                    break;
                case (int)Browser.FieldTypes.MFFloat:
                    eventOut = new Field.EventOutMFFloat(this, field);
                    break;
                case (int)Browser.FieldTypes.MFInt32:
                    eventOut = new Field.EventOutMFInt32(this, field);
                    break;
                case (int)Browser.FieldTypes.MFNode:
                    eventOut = new Field.EventOutMFNode(this, field);
                    break;
                case (int)Browser.FieldTypes.MFRotation:
                    eventOut = new Field.EventOutMFRotation(this, field);
                    break;
                case (int)Browser.FieldTypes.MFString:
                    eventOut = new Field.EventOutMFString(this, field);
                    break;
                case (int)Browser.FieldTypes.MFTime:
                    eventOut = new Field.EventOutMFTime(this, field);
                    break;
                case (int)Browser.FieldTypes.MFVec2f:
                    eventOut = new Field.EventOutMFVec2f(this, field);
                    break;
                case (int)Browser.FieldTypes.MFVec3f:
                    eventOut = new Field.EventOutMFVec3f(this, field);
                    break;
                default:
                    throw new InvalidEventOutException("Unknown field type \"" + eventOutType + "\"");
            }
            
            // Enter it in the cache...
            if (eventOutCache_ == null)
            {
                eventOutCache_ = new Hashtable();
            }
            // The wrapper is cached under the requested name as given.
            eventOutCache_[name] = eventOut;

            // Add a _changed and no _changed version if it's an exposedField...
            if (accessType == INPUT_OUTPUT)
            {
                if (name.EndsWith("_changed"))
                {
                    // Eight is the length of "_changed". For example, "position_changed" is also
                    // stored as "position".
                    eventOutCache_[name.Substring(0, name.Length - 8)] = eventOut;
                }
                else
                {
                    // A plain name such as "position" also gets the "position_changed" alias for
                    // input/output fields.
                    eventOutCache_[name + "_changed"] = eventOut;
                }
            }

            return eventOut;
        }

        #endregion

        #region DllImports to Local (C) library

        // These are _not_ public methods in the official EAI! They are not
        // exposed to the EAI users!

        [DllImport("dotNET_link", EntryPoint="dotNet_Node_Release", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern void internal_Dispose(IntPtr node);
        [DllImport("dotNET_link", EntryPoint="dotNet_Node_GetType", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr internal_GetType(IntPtr node);
        [DllImport("dotNET_link", EntryPoint="dotNet_Free", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern void internal_Free(IntPtr pointer);
        [DllImport("dotNET_link", EntryPoint="dotNet_Node_GetEventIn", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr internal_GetEventIn(IntPtr node, string name, out int type, out int accessType);
        [DllImport("dotNET_link", EntryPoint="dotNet_Node_GetEventOut", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr internal_GetEventOut(IntPtr node, string name, out int type, out int accessType);

        #endregion
    }
}
