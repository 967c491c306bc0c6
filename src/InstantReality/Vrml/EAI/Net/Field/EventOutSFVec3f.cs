/*
 * Exposes a three-float field that the browser holds under an integer handle. GetValue fetches the
 * raw bytes from the browser and decodes three big-endian floats. Listeners attach through the
 * VrmlEvent event or the obsolete delegate methods. While either list is non-empty the browser
 * holds outSlotDelegate_, whose calls reach RaiseEvent, and RaiseEvent notifies both lists.
 * Equality and hashing depend only on the handle.
 */
namespace InstantReality.Vrml.EAI.Net.Field
{
	using System;
	using System.IO;
	
		using global::Vrml.EAI;
		using global::Vrml.EAI.Field;

		using global::Vrml.EAI.Event;

	using Hermes;
  internal sealed class EventOutSFVec3f : global::Vrml.EAI.Field.EventOutSFVec3f
  {
    public override event VrmlEventHandler VrmlEvent
    {
      add
      {
	lock (this)
	  {
	    // Interest is registered only on the step from no listeners of either kind to one, so
	    // adding further handlers does not register again.
	    if (vrmlEvent_ == null && onEvent_ == null)
	      {
		browser_.RegisterOutSlotInterest(handle_, outSlotDelegate_);
	      }
	    vrmlEvent_ += value;
	  }
      }
      remove
      {
	lock (this)
	  {
	    vrmlEvent_ -= value;
	    // The check comes after removal, so interest is dropped only once the last listener of
	    // either kind is gone.
	    if (vrmlEvent_ == null && onEvent_ == null)
	      {
		browser_.DisposeOutSlotInterest(handle_, outSlotDelegate_);
	      }
	  }
      }
    }
    private event VrmlEventHandler vrmlEvent_;

    public override object UserData
    {
      get
      {
	return userData_;
      }
      set
      {
	userData_ = value;
      }
    }
    [Obsolete] private event
    VrmlEventDelegate onEvent_;

    internal EventOutSFVec3f(InstantReality.Vrml.EAI.Net.Browser browser,
				    int handle)
    {
      browser_ = browser;
      handle_ = handle;
      // One delegate instance is kept, so the register and dispose calls receive the same object.
      outSlotDelegate_ =
	new InstantReality.AEI.Client.OutSlotDelegate(RaiseEvent);
    }

    ~EventOutSFVec3f()
    {
      try { browser_.UnregisterField(handle_); }
      catch {}
    }

    public override float[] GetValue()
    {
      try
	{
	  byte[] buf = browser_.GetFieldValue(handle_);
	  MemoryStream ms = new MemoryStream(buf);
	  BigEndianBinaryReader br = new BigEndianBinaryReader(ms);
	  float[] value = new float[3];
	  value[0] = br.ReadSingle();
	  value[1] = br.ReadSingle();
	  value[2] = br.ReadSingle();
	  return value;
	}
      catch (IOException e)
	{
	  // ReadExactly throws EndOfStreamException, an IOException, when the buffer holds fewer than
	  // 12 bytes; it surfaces here as a ConnectionException.
	  throw new ConnectionException(e.Message);
	}
    }

    /// <summary>
    /// vec must hold at least three elements; a shorter array throws IndexOutOfRangeException,
    /// which is not converted.
    /// </summary>
    public override void GetValue(float[] vec)
    {
      try
	{
	  byte[] buf = browser_.GetFieldValue(handle_);
	  MemoryStream ms = new MemoryStream(buf);
	  BigEndianBinaryReader br = new BigEndianBinaryReader(ms);
	  vec[0] = br.ReadSingle();
	  vec[1] = br.ReadSingle();
	  vec[2] = br.ReadSingle();
	}
      catch (IOException e)
	{
	  throw new ConnectionException(e.Message);
	}
    }
    
    [Obsolete]
    public override void AddVrmlEventDelegate(VrmlEventDelegate
					   vrmlEventDelegate)
     {
       lock (this)
	 {
	    if (vrmlEvent_ == null && onEvent_ == null)
	      {
		browser_.RegisterOutSlotInterest(handle_, outSlotDelegate_);
	      }
	    onEvent_ += vrmlEventDelegate;
	 }
    }

    [Obsolete]
    public override void RemoveVrmlEventDelegate(VrmlEventDelegate
						vrmlEventDelegate)
    {
       lock (this)
	 {
	   onEvent_ -= vrmlEventDelegate;
	    if (vrmlEvent_ == null && onEvent_ == null)
	      {
		browser_.DisposeOutSlotInterest(handle_, outSlotDelegate_);
	      }
	 }
    }

    public override bool Equals(object other)
    {
      if (!(other is EventOutSFVec3f)) return false;
      EventOutSFVec3f that = (EventOutSFVec3f)other;
      return handle_ == that.handle_;
    }
    
    public bool Equals(EventOutSFVec3f other)
    {
      return other != null && handle_ == other.handle_;
    }
    
    public override int GetHashCode()
    {
      return handle_;
    }
    
    private void RaiseEvent(double timestamp)
    {
      // Each listener list runs in its own try block, so an exception from the obsolete delegates
      // does not stop the event handlers from running.
      try
	{
	  if (onEvent_ != null)
	    {
	      onEvent_(new VrmlEvent(this, timestamp, userData_));
	    }
	}
      catch
	{
	}

      try
	{
	  if (vrmlEvent_ != null)
	    {
	      vrmlEvent_(this, new VrmlEventArgs(timestamp, userData_));
	    }
	}
      catch
	{
	}
    }

    private object userData_ = null;
    private InstantReality.Vrml.EAI.Net.Browser browser_ = null;
    private int handle_ = 0;
    private InstantReality.AEI.Client.OutSlotDelegate outSlotDelegate_;
  }
}
