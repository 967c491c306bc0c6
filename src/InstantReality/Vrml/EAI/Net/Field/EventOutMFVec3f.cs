/*
 * Wraps one outgoing multi-valued 3D vector field of a browser, identified by an integer handle,
 * as an EAI event-out object. Reads ask the browser for the field's bytes on each call and decode
 * them as big-endian: a 32-bit vector count, then three 32-bit floats per vector. The GetValue
 * overloads return a new jagged array or fill a caller-supplied jagged or flat array. The
 * Get1Value overloads read one vector by index. The VrmlEvent event and the obsolete delegate list
 * share one browser registration. It is made for the first listener of either kind, dropped when
 * both lists empty, and callbacks arrive through RaiseEvent.
 */
using System;
using System.IO;
using System.Text;

using static InstantReality.AEI.Client;

using Hermes;

namespace InstantReality.Vrml.EAI.Net.Field
{
	// EventOutMFVec3f
	internal sealed class EventOutMFVec3f : global::Vrml.EAI.Field.EventOutMFVec3f
	{
		private OutSlotDelegate outSlotDelegate_;
		private object userData_ = null;
		private Browser browser_ = null;
		private int handle_ = 0;
      
		internal EventOutMFVec3f (Browser browser, int handle)
		{
			browser_ = browser;
			handle_  = handle;
         
			// A single delegate instance is stored so registering and disposing interest refer to
			// the same callback object.
			outSlotDelegate_ = new OutSlotDelegate (RaiseEvent);
		}

		override public int Size { get { return browser_.GetFieldSize (handle_); } }

		public override event global::Vrml.EAI.Event.VrmlEventHandler VrmlEvent {
		    add {
		       // The lock keeps the check for no listeners and the add together, so concurrent
		       // first subscribers register interest once.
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
                  // Checks both lists, so obsolete delegates keep the registration alive after the
                  // last VrmlEvent handler is removed.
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
		~EventOutMFVec3f () {
			try {
				// Any exception is discarded, because one escaping a finalizer would end the
				// process.
				browser_.UnregisterField (handle_);
			} catch {
			}
		}

      // Gets value.
      public override Single[][] GetValue () {
		   try {
			   byte[] data = browser_.GetFieldValue (handle_);
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
			   // Example: count 2 means a 28-byte reply (4 + 2 × 3 × 4); floats at bytes 4-15 form
			   // vector 0 and bytes 16-27 form vector 1.
			   int size = br.ReadInt32 ();
			   Single[][] mfvec3f = new Single[size][];
            for (int i=0; i<size; ++i) {
              mfvec3f[i] = new Single [3];
              mfvec3f[i][0] = br.ReadSingle ();
              mfvec3f[i][1] = br.ReadSingle ();
              mfvec3f[i][2] = br.ReadSingle ();
            }
			   
            return mfvec3f;
         }
         catch (System.IO.IOException ex) {
		      // Only the message text survives; the IOException itself is not kept as an inner
		      // exception.
		      throw new global::Vrml.EAI.ConnectionException (ex.Message);
		   }
      }

      /// <summary>
      /// No inner arrays are created, so each vec[i] must already exist with at least three entries
      /// for every vector in the reply.
      /// </summary>
      public override void GetValue (Single[][] vec) {
		   try {
			   byte[] data = browser_.GetFieldValue (handle_);
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
			   int size = br.ReadInt32 ();
			   for (int i=0; i<size; ++i) {
              vec[i][0] = br.ReadSingle ();
              vec[i][1] = br.ReadSingle ();
              vec[i][2] = br.ReadSingle ();
            }
         }
         catch (System.IO.IOException ex) {
		      throw new global::Vrml.EAI.ConnectionException(ex.Message);
		   }
      }

      public override void GetValue (Single[] vec) {
		   try {
			   byte[] data = browser_.GetFieldValue (handle_);
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
			   int size = br.ReadInt32 ();
			   // The index moves three places per vector, so vector i occupies 3i to 3i+2; count 2
			   // fills vec[0] to vec[5].
			   int index = 0;
			   for (int i=0; i<size; ++i) {
              vec[index++] = br.ReadSingle ();
              vec[index++] = br.ReadSingle ();
              vec[index++] = br.ReadSingle ();
            }
         }
         catch (System.IO.IOException ex) {
		      throw new global::Vrml.EAI.ConnectionException(ex.Message);
		   }
      }

      public override Single[] Get1Value (int index) {
		   try {
			   byte[] data = browser_.Get1FieldValue (handle_, index);
			   // A null reply from the browser surfaces as an index error.
			   if (data == null) {
			      throw new System.IndexOutOfRangeException();
			   }
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
            // The per-element reply holds just x, y and z as three floats, 12 bytes, with no count
            // in front.
            Single[] mfvec3f = new Single [3];
            mfvec3f[0] = br.ReadSingle ();
            mfvec3f[1] = br.ReadSingle ();
            mfvec3f[2] = br.ReadSingle ();

            return mfvec3f;
         }
         catch (System.IO.IOException ex) {
		      throw new global::Vrml.EAI.ConnectionException(ex.Message);
		   }
      }

      /// <summary>
      /// Writes col[0] to col[2] only; col must have at least three entries, and longer arrays keep
      /// their other values.
      /// </summary>
      public override void Get1Value (int index, Single[] col) {
		   try {
			   byte[] data = browser_.Get1FieldValue (handle_, index);
			   if (data == null) {
			      throw new System.IndexOutOfRangeException();
			   }
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
            col[0] = br.ReadSingle ();
            col[1] = br.ReadSingle ();
            col[2] = br.ReadSingle ();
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
	      // Identity is the handle alone, consistent with GetHashCode returning it.
	      return other is EventOutMFVec3f && handle_ == ((EventOutMFVec3f) other).handle_;
	   }
	   
      public bool Equals (EventOutMFVec3f other) {
	      return other != null && handle_ == other.handle_;
	   }
	   
      public override int GetHashCode () {
	      return handle_;
	   }
		
		void RaiseEvent (double timestamp)
		{
			// Each list has its own try block, so an exception in an obsolete delegate cannot keep
			// VrmlEvent handlers from being called; exceptions from either list are discarded.
			try {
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
