/*
 * Reads an array of RGB colors from a browser-side field identified by an integer handle and
 * notifies subscribers when that field changes. Reads fetch the field's bytes from the browser and
 * decode a 32-bit count followed by three floats per color, either into new arrays or into
 * caller-supplied ones. Subscription goes through two handler lists, the event and the obsolete
 * delegate methods. Both share one browser registration, made when the first handler arrives and
 * dropped when the last leaves, and the browser then calls RaiseEvent through the stored delegate.
 */
using System;

namespace InstantReality.Vrml.EAI.Net.Field {

internal sealed class EventOutMFColor : global::Vrml.EAI.Field.EventOutMFColor {
  private InstantReality.AEI.Client.OutSlotDelegate outSlotDelegate_;
  private object userData_ = null;
  private Browser browser_ = null;
  private int handle_ = 0;

  internal EventOutMFColor(Browser browser, int handle) {
    browser_ = browser;
    handle_ = handle;
    // Created once, so the same delegate instance is passed to both RegisterOutSlotInterest and
    // DisposeOutSlotInterest.
    outSlotDelegate_ = new InstantReality.AEI.Client.OutSlotDelegate(this.RaiseEvent);
  }

  public override int Size {
    // Asked of the browser on every read, not cached.
    get {return browser_.GetFieldSize(handle_);}
  }

  public override object UserData {
    get {return userData_;}
    set {userData_ = value;}
  }

  ~EventOutMFColor() {
    try {
      browser_.UnregisterField(handle_);
    } catch {
    }
  }

  public override float[][] GetValue() {
    try {
      byte[] bytes = browser_.GetFieldValue(handle_);
      System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes);
      Hermes.BigEndianBinaryReader reader = new Hermes.BigEndianBinaryReader (stream);
      // Decoded layout: a 32-bit count, then 12 bytes per color; a count of 0 yields an empty
      // array.
      int size = reader.ReadInt32();
      float[][] col = new float[size][];
      for (int i = 0; i < size; i++) {
	col[i] = new float[3];
	col[i][0] = reader.ReadSingle();
	col[i][1] = reader.ReadSingle();
	col[i][2] = reader.ReadSingle();
      }
      return col;
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  /// <summary>
  /// Fills the caller's arrays in place. vec needs at least count rows of three entries each, since
  /// the count comes from the browser rather than from vec.
  /// </summary>
  public override void GetValue(float[][] vec) {
    try {
      byte[] bytes = browser_.GetFieldValue(handle_);
      System.IO.MemoryStream stream  = new System.IO.MemoryStream(bytes);
      Hermes.BigEndianBinaryReader reader = new Hermes.BigEndianBinaryReader (stream);
      int size = reader.ReadInt32();
      for (int i = 0; i < size; i++)
      {
	vec[i][0] = reader.ReadSingle();
	vec[i][1] = reader.ReadSingle();
	vec[i][2] = reader.ReadSingle();
      }
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override void GetValue(float[] vec) {
    try {
      byte[] bytes = browser_.GetFieldValue(handle_);
      System.IO.MemoryStream stream  = new System.IO.MemoryStream(bytes);
      Hermes.BigEndianBinaryReader reader = new Hermes.BigEndianBinaryReader (stream);
      int size = reader.ReadInt32();
      // Colors are stored flat, three entries apiece: two colors fill vec[0] to vec[5].
      int index = 0; 
      for (int i = 0; i < size; i++)
      {
	vec[index++] = reader.ReadSingle();
	vec[index++] = reader.ReadSingle();
	vec[index++] = reader.ReadSingle();
      }
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override float[] Get1Value(int index) {
    try {
      byte[] bytes = browser_.Get1FieldValue(handle_, index);
      // A null reply from the browser is treated as an index out of range for this field.
      if (bytes == null) throw new IndexOutOfRangeException();
      System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes);
      Hermes.BigEndianBinaryReader reader = new Hermes.BigEndianBinaryReader (stream);
      float[] col = new float[3];
      col[0] = reader.ReadSingle();
      col[1] = reader.ReadSingle();
      col[2] = reader.ReadSingle();
      return col;
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public override void Get1Value(int index, float[] col) {
    try {
      byte[] bytes = browser_.Get1FieldValue(handle_, index);
      if (bytes == null) throw new IndexOutOfRangeException();
      System.IO.MemoryStream stream  = new System.IO.MemoryStream(bytes);
      Hermes.BigEndianBinaryReader reader = new Hermes.BigEndianBinaryReader (stream);
      col[0] = reader.ReadSingle();
      col[1] = reader.ReadSingle();
      col[2] = reader.ReadSingle();
    } catch (System.IO.IOException e) {
      throw new global::Vrml.EAI.ConnectionException(e.Message);
    }
  }

  public  override event global::Vrml.EAI.Event.VrmlEventHandler VrmlEvent
	{
		add
		{
			lock(this)
			{
				// Registration happens only when neither handler list has subscribers, so a second
				// handler reuses the existing browser registration.
				if (vrmlEvent_ == null && onEvent_ == null) {
					browser_.RegisterOutSlotInterest(handle_, outSlotDelegate_);
				}
				vrmlEvent_ += value;
			}
		}
		remove
		{
			lock(this)
			{
				vrmlEvent_ -= value;
				// The browser registration is dropped only once both lists are empty.
				if (vrmlEvent_ == null && onEvent_ == null) {
					browser_.DisposeOutSlotInterest(handle_, outSlotDelegate_);
				}
			}
		}
	}

	private event global::Vrml.EAI.Event.VrmlEventHandler vrmlEvent_;
	[Obsolete]
	private event global::Vrml.EAI.Event.VrmlEventDelegate onEvent_;

  [Obsolete]
  public override void AddVrmlEventDelegate (global::Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate) {
    // Locks the same object as the event accessors, so the empty check and the list update are not
    // split by a concurrent add or remove.
    lock (this) {
      if (vrmlEvent_ == null && onEvent_ == null) {
        browser_.RegisterOutSlotInterest(handle_, outSlotDelegate_);
      }
      onEvent_ += vrmlEventDelegate;
    }
  }

  [Obsolete]
  public override void RemoveVrmlEventDelegate (global::Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate) {
    lock (this) {
      onEvent_ -= vrmlEventDelegate;
      if (vrmlEvent_ == null && onEvent_ == null) {
        browser_.DisposeOutSlotInterest(handle_, outSlotDelegate_);
      }
    }
  }

  public override bool Equals(object other) {
    if (!(other is EventOutMFColor)) return false;
    return handle_ == ((EventOutMFColor)other).handle_;
  }
  public bool Equals(EventOutMFColor other) {
    return other != null && handle_ == other.handle_;
  }

  public override int GetHashCode () {
    return handle_;
  }

  //
  // Called when a field event is received by the browser.  Invokes the delegates
  // that are associated with field change events.
  //
  private void RaiseEvent(double timestamp) {
    // Each handler list runs in its own try block, so an exception from an obsolete-style delegate
    // neither stops the event handlers nor leaves RaiseEvent.
    try {
      if (this.onEvent_ != null) {
	global::Vrml.EAI.Event.VrmlEvent eventData = new global::Vrml.EAI.Event.VrmlEvent(this, timestamp, userData_);
	onEvent_(eventData);
      }
    } catch {
    }

    try {
      if (this.vrmlEvent_ != null) {
	global::Vrml.EAI.Event.VrmlEventArgs ea = new global::Vrml.EAI.Event.VrmlEventArgs(timestamp, userData_);
        vrmlEvent_(this, ea);
      }
    } catch {
    }
  }
}

} // namespace
