/*
 * Wraps one outgoing multi-valued time field of a browser, identified by an integer handle, as an
 * EAI event-out object. Each read asks the browser afresh and decodes a big-endian reply: a 32-bit
 * element count followed by that many 64-bit doubles. Both kinds of listener, the VrmlEvent event
 * and the obsolete delegate list, share one browser registration. The first listener of either
 * kind registers interest, and the removal that leaves both lists empty disposes it. The browser
 * calls back through RaiseEvent, which hands the timestamp and UserData to both lists.
 */
using System;
using System.IO;
using System.Text;

using static InstantReality.AEI.Client;

using Hermes;

namespace InstantReality.Vrml.EAI.Net.Field
{
	// EventOutMFTime
	internal sealed class EventOutMFTime : global::Vrml.EAI.Field.EventOutMFTime
	{
		private OutSlotDelegate outSlotDelegate_;
		private object userData_ = null;
		private Browser browser_ = null;
		private int handle_ = 0;
      
		internal EventOutMFTime (Browser browser, int handle)
		{
			browser_ = browser;
			handle_  = handle;
         
			// Created once and kept in a field, so registration and disposal both hand the browser
			// the same delegate instance.
			outSlotDelegate_ = new OutSlotDelegate (RaiseEvent);
		}

		override public int Size { get { return browser_.GetFieldSize (handle_); } }

		public override event global::Vrml.EAI.Event.VrmlEventHandler VrmlEvent {
		    add {
		       // The lock joins the empty-check and the add into one step, so two concurrent first
		       // subscribers cannot both register interest.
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
                  // Both lists are checked, so removing the last VrmlEvent handler keeps the
                  // registration while obsolete delegates remain attached.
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
		~EventOutMFTime () {
			try {
				// Exceptions are swallowed because an exception escaping a finalizer ends the
				// process.
				browser_.UnregisterField (handle_);
			} catch {
			}
		}

      // Gets value.
      public override Double[] GetValue () {
		   try {
			   byte[] data = browser_.GetFieldValue (handle_);
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
			   // Example: a 20-byte reply holding count 2 yields two doubles, read from bytes 4-11
			   // and 12-19.
			   int size = br.ReadInt32 ();
			   Double[] result = new Double [size];
            for (int i=0; i<size; ++i) {
              result[i] = br.ReadDouble ();
            }
			   
            return result;
         }
         catch (System.IO.IOException ex) {
		      // Only the message is carried over; the IOException is not attached as an inner
		      // exception.
		      throw new global::Vrml.EAI.ConnectionException (ex.Message);
		   }
      }

      /// <summary>
      /// Writes the elements into the caller's array without resizing it, so vec needs at least as
      /// many slots as the count in the reply.
      /// </summary>
      public override void GetValue (Double[] vec) {
		   try {
			   byte[] data = browser_.GetFieldValue (handle_);
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
			   int size = br.ReadInt32 ();
			   for (int i=0; i<size; ++i) {
              vec[i] = br.ReadDouble ();
            }
         }
         catch (System.IO.IOException ex) {
		      throw new global::Vrml.EAI.ConnectionException(ex.Message);
		   }
      }

      public override Double Get1Value (int index) {
		   try {
			   byte[] data = browser_.Get1FieldValue (handle_, index);
			   // A null reply from the browser is reported to the caller as an index error.
			   if (data == null) {
			      throw new System.IndexOutOfRangeException();
			   }
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);

            // The single-element reply has no count prefix, only one 8-byte double.
            return br.ReadDouble ();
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
	      // Equality and the hash depend only on the handle, so two wrappers for the same handle
	      // compare equal.
	      return other is EventOutMFTime && handle_ == ((EventOutMFTime) other).handle_;
	   }
	   
      public bool Equals (EventOutMFTime other) {
	      return other != null && handle_ == other.handle_;
	   }
	   
      public override int GetHashCode () {
	      return handle_;
	   }
		
		void RaiseEvent (double timestamp)
		{
			try {
				// Each list runs in its own try block, so an exception from an obsolete delegate
				// does not stop the VrmlEvent handlers.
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
