/*
 * Reads an MFString eventOut of a networked browser, identified by its handle, and relays its
 * change notifications to .NET handlers. Each read asks the browser for the field's raw bytes and
 * decodes a big-endian int32 count, then an int32 byte length and UTF-8 bytes for each string.
 * IOException is rethrown as ConnectionException. The VrmlEvent handlers and the obsolete
 * delegates share one out-slot interest with the browser. It is registered when the first handler
 * of either kind is added and disposed when both lists become empty, and RaiseEvent passes each
 * timestamp to both lists.
 */
using System;
using System.IO;
using System.Text;

using static InstantReality.AEI.Client;

using Hermes;

namespace InstantReality.Vrml.EAI.Net.Field
{
	// EventOutMFString
	internal sealed class EventOutMFString : global::Vrml.EAI.Field.EventOutMFString
	{
		private OutSlotDelegate outSlotDelegate_;
		private object userData_ = null;
		private Browser browser_ = null;
		private int handle_ = 0;
      
		internal EventOutMFString (Browser browser, int handle)
		{
			browser_ = browser;
			handle_  = handle;
         
			// One delegate instance is kept so that registering and disposing the out-slot
			// interest pass the browser the same object.
			outSlotDelegate_ = new OutSlotDelegate (RaiseEvent);
		}

		/// <summary>
		/// Size asks the browser on every read and caches nothing.
		/// </summary>
		override public int Size { get { return browser_.GetFieldSize (handle_); } }

		public override event global::Vrml.EAI.Event.VrmlEventHandler VrmlEvent {
		    add {
		       lock(this) {
                  if (vrmlEvent_ == null && onEvent_ == null)
                  {
                     browser_.RegisterOutSlotInterest (handle_, outSlotDelegate_);
                  }
                  vrmlEvent_ += value;
               }
            }
            remove {
               lock(this) {
                  vrmlEvent_ -= value;
                  // The check runs after the removal, so removing a handler while both lists are
                  // already empty sends another dispose.
                  if (vrmlEvent_ == null && onEvent_ == null)
                  {
                     browser_.DisposeOutSlotInterest (handle_, outSlotDelegate_);
                  }
               }
            }
		}
		
		event global::Vrml.EAI.Event.VrmlEventHandler vrmlEvent_;
      public override object UserData {
         get { return userData_; } set { userData_ = value; }
      }

		[Obsolete]
		event global::Vrml.EAI.Event.VrmlEventDelegate onEvent_;

		// destructor
		~EventOutMFString () {
			try {
				// The finalizer releases the field handle with the browser. Every exception, for
				// example one from a closed connection, is swallowed because an exception escaping
				// a finalizer ends the process.
				browser_.UnregisterField (handle_);
			} catch {
			}
		}

      // Gets value.
      public override String[] GetValue () {
		   try {
			   byte[] data = browser_.GetFieldValue (handle_);
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
			   // For example, the bytes 00000002, 00000001 'a', 00000002 'b' 'c' decode to { "a",
			   // "bc" }.
			   int size = br.ReadInt32 ();
			   String[] result = new String [size];
            for (int i=0; i<size; ++i) {
              int stringSize = br.ReadInt32 ();
              byte[] bytes = br.ReadBytes (stringSize);

              result[i] = Encoding.UTF8.GetString (bytes);
            }
			   
            return result;
         }
         catch (System.IO.IOException ex) {
		      throw new global::Vrml.EAI.ConnectionException (ex.Message);
		   }
      }

      public override void GetValue (String[] vec) {
		   try {
			   byte[] data = browser_.GetFieldValue (handle_);
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
			   // The caller's array is filled from index 0. If it is shorter than the field's
			   // count, the write throws IndexOutOfRangeException.
			   int size = br.ReadInt32 ();
			   for (int i=0; i<size; ++i) {
              int stringSize = br.ReadInt32 ();
              byte[] bytes = br.ReadBytes (stringSize);

              vec[i] = Encoding.UTF8.GetString (bytes);
            }
         }
         catch (System.IO.IOException ex) {
		      throw new global::Vrml.EAI.ConnectionException(ex.Message);
		   }
      }

      public override String Get1Value (int index) {
		   try {
			   // A null reply means the index is outside the field. A non-null reply holds one
			   // length-prefixed string with no count before it.
			   byte[] data = browser_.Get1FieldValue (handle_, index);
			   if (data == null) {
			      throw new System.IndexOutOfRangeException();
			   }
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
            int stringSize = br.ReadInt32 ();
            byte[] bytes = br.ReadBytes (stringSize);

            return Encoding.UTF8.GetString (bytes);
         }
         catch (System.IO.IOException ex) {
		      throw new global::Vrml.EAI.ConnectionException(ex.Message);
		   }
      }

		[Obsolete]
		public override void AddVrmlEventDelegate (global::Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate)
		{
			lock(this) {
            if (vrmlEvent_ == null && onEvent_ == null)
            {
               browser_.RegisterOutSlotInterest (handle_, outSlotDelegate_);
            }
            onEvent_ += vrmlEventDelegate;
         }
		}

		[Obsolete]
		public override void RemoveVrmlEventDelegate (global::Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate)
		{
			lock(this) {
            onEvent_ -= vrmlEventDelegate;
            if (vrmlEvent_ == null && onEvent_ == null)
            {
               browser_.DisposeOutSlotInterest (handle_, outSlotDelegate_);
            }
         }
		}

      public override bool Equals (object other) {
	      // Equality and the hash code use only the handle, so two wrappers of the same field
	      // compare equal.
	      return other is EventOutMFString && handle_ == ((EventOutMFString) other).handle_;
	   }
	   
      public bool Equals (EventOutMFString other) {
	      return other != null && handle_ == other.handle_;
	   }
	   
      public override int GetHashCode () {
	      return handle_;
	   }
		
		void RaiseEvent (double timestamp)
		{
			try {
				// Each list runs in its own try, so a throw in the obsolete list does not skip the
				// VrmlEventHandler list. A throw does stop the later handlers within the same
				// list, and the exception is discarded.
				if (onEvent_ != null) {
					onEvent_ (new global::Vrml.EAI.Event.VrmlEvent (this, timestamp, userData_));
				}
			} catch {}

			try {
				if (vrmlEvent_ != null) {
					vrmlEvent_ (this, new global::Vrml.EAI.Event.VrmlEventArgs (timestamp, userData_));
				}
			} catch {}
		}
	}
}
