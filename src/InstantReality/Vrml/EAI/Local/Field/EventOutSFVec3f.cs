/*
 * Exposes a native SFVec3f field handle as an EAI event-out whose value is read by P/Invoke into a
 * three-float array. Two subscriber lists, the VrmlEvent handlers and the obsolete
 * VrmlEventDelegate list, share one native listener. The first subscriber to either list starts
 * that listener, and it is stopped once both lists are empty. The native side calls RaiseEvent
 * with a timestamp, which fans out to both lists. Dispose stops the listener and zeroes field_,
 * after which every guarded member throws InvalidEventOutException.
 */
using System;
using System.Runtime.InteropServices;
using Vrml.EAI.Event;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local.Field
{
  /// <summary>
  /// Provides an EventOutSFVec3f in EAI 'local' mode without serialisation.
  /// </summary>
  /// <since>2.0</since>
  internal sealed class EventOutSFVec3f : global::Vrml.EAI.Field.EventOutSFVec3f, IDisposable
  {
    /// <summary>
    /// Subscription is counted across both handler lists, so the native listener is started exactly
    /// when the first handler of either kind arrives, not once per handler.
    /// </summary>
    public override event VrmlEventHandler VrmlEvent
    {
      add
      {
        if (field_ == IntPtr.Zero)
          throw new InvalidEventOutException();
        lock(this)
        {
          if (vrmlEvent_    == null &&
            onEvent_      == null )
          {
            // The callback delegate is kept in a field rather than passed as a temporary, so it
            // stays reachable from managed code for as long as native code may invoke it.
            if (raiseEventDelegate_ == null)
              raiseEventDelegate_ = new RaiseEventDelegate(RaiseEvent);
            // The returned listener handle is kept because stopping events later needs both the
            // field and this handle.
            listener_ = internal_StartEvents(field_, raiseEventDelegate_);
          }
          vrmlEvent_ += value;
        }
      }
      remove
      {
        if (field_ == IntPtr.Zero)
          throw new InvalidEventOutException();
        lock(this)
        {
          vrmlEvent_ -= value;
          // The check runs after the removal, so the native listener stops only when this removal
          // leaves both lists empty.
          if (vrmlEvent_    == null &&
            onEvent_      == null)
          {
            internal_StopEvents(field_,listener_);
            listener_ = IntPtr.Zero;
          }
        }
      }
    }

    /// <summary>
    /// Handlers for the VrmlEvent event; RaiseEvent invokes them after the obsolete delegates.
    /// </summary>
    private event VrmlEventHandler vrmlEvent_ = null;

    public override object UserData
    {
      get
      {
        if (field_ == IntPtr.Zero)
          throw new InvalidEventOutException();
        return userData_;
      }
      set
      {
        if (field_ == IntPtr.Zero)
          throw new InvalidEventOutException();
        userData_ = value;
      }
    }

    /// <summary>
    /// Obsolete delegate list that shares the same native listener and start/stop logic as
    /// vrmlEvent_.
    /// </summary>
    [Obsolete()]
    private event VrmlEventDelegate onEvent_ = null;

    /// <summary>
    /// The field handle is not checked here; a zero handle makes every guarded member throw from
    /// the start.
    /// </summary>
    internal EventOutSFVec3f(
      InternalNode      node,
      IntPtr            field)
    {
      node_ = node;
      field_ = field;
    }

    ~EventOutSFVec3f()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The field_ test makes a second call a no-op; clearing field_ last also marks the object
    /// invalid for all public members.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (field_ != IntPtr.Zero)
      {
        if (listener_ != IntPtr.Zero)
        {
          internal_StopEvents(field_,listener_);
          listener_ = IntPtr.Zero;
        }
        raiseEventDelegate_ = null;
        userData_ = null;
        node_ = null;
        field_ = IntPtr.Zero;
        onEvent_  = null;
        vrmlEvent_ = null;
      }
    }

    public override float[] GetValue()
    {
      if (field_ == IntPtr.Zero)
        throw new InvalidEventOutException();
      // Each call allocates a fresh array of three floats for the native call to fill.
      float[] val = new float[3];
      internal_GetValue(field_,val);
      return val;
    }

    public override void GetValue(float[] vec)
    {
      if (field_ == IntPtr.Zero)
        throw new InvalidEventOutException();
      // Arrays shorter than three are rejected before the native call writes into vec.
      if (vec.Length < 3)
        throw new IndexOutOfRangeException();
      internal_GetValue(field_,vec);
    }

    [Obsolete()]
    public override void AddVrmlEventDelegate(VrmlEventDelegate vrmlEventDelegate)
    {
      if (field_ == IntPtr.Zero)
        throw new InvalidEventOutException();
      lock (this)
      {
        if ( onEvent_     == null &&
            vrmlEvent_    == null )
        {
          if (raiseEventDelegate_ == null)
            raiseEventDelegate_ = new RaiseEventDelegate(RaiseEvent);
          listener_ = internal_StartEvents(field_, raiseEventDelegate_);
        }
        onEvent_ += vrmlEventDelegate;
      }
    }

    [Obsolete()]
    public override void RemoveVrmlEventDelegate(VrmlEventDelegate vrmlEventDelegate)
    {
      if (field_ == IntPtr.Zero)
        throw new InvalidEventOutException();
      lock(this)
      {
        onEvent_ -= vrmlEventDelegate;
        if ( onEvent_     == null &&
             vrmlEvent_    == null )
        {
          internal_StopEvents(field_,listener_);
          listener_ = IntPtr.Zero;
        }
      }
    }

    /// <summary>
    /// Copying each list into a local before the null test means a handler removed on another
    /// thread between the test and the call cannot turn into a null invocation. Obsolete delegates
    /// fire first, and both kinds receive the current userData_.
    /// </summary>
    private void RaiseEvent(double timestamp)
    {
      VrmlEventDelegate onEvent = onEvent_;
      if (onEvent != null)
        onEvent(new VrmlEvent(this,timestamp,userData_));

      VrmlEventHandler vrmlHandler = vrmlEvent_;
      if (vrmlHandler != null)
        vrmlHandler(this,new VrmlEventArgs(timestamp,userData_));
    }

    private object userData_ = null;

    delegate void RaiseEventDelegate(double timestamp);

    private RaiseEventDelegate raiseEventDelegate_;

    private InternalNode node_;

    /// <summary>
    /// Native entry points into the link library; field_ and listener_ are the opaque handles they
    /// exchange.
    /// </summary>
    [DllImport(@"dotNET_link",CharSet=CharSet.Unicode,CallingConvention=CallingConvention.Cdecl,EntryPoint="dotNet_SFVec3f_GetValue")]
    private extern static void internal_GetValue(IntPtr field, [Out][MarshalAs(UnmanagedType.LPArray,SizeConst=3)] float[] value);

    [DllImport(@"dotNET_link",CharSet=CharSet.Unicode,CallingConvention=CallingConvention.Cdecl,EntryPoint="dotNet_Field_StartEvents")]
    private extern static IntPtr internal_StartEvents(IntPtr field, RaiseEventDelegate raiseEventDelegate);

    [DllImport(@"dotNET_link",CharSet=CharSet.Unicode,CallingConvention=CallingConvention.Cdecl,EntryPoint="dotNet_Field_StopEvents")]
    private extern static void internal_StopEvents(IntPtr field, IntPtr listener);

    private IntPtr field_;

    private IntPtr listener_;
  }
}
