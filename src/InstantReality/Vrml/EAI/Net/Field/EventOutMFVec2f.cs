/*
 * Wraps one outgoing multi-valued 2D vector field of a browser, identified by an integer handle,
 * as an EAI event-out object. Every read fetches the field's bytes from the browser and decodes
 * them big-endian: a 32-bit count of vectors, then two 32-bit floats per vector. The GetValue
 * overloads differ only in where the floats go: a new jagged array, the caller's jagged array, or
 * the caller's flat array. The Get1Value overloads fetch a single vector by index. Listeners use
 * the same shared-registration scheme as the other event-out wrappers: the first of either kind
 * registers with the browser, and the last one removed disposes the registration.
 */
using System;
using System.IO;
using System.Text;

using static InstantReality.AEI.Client;

using Hermes;

namespace InstantReality.Vrml.EAI.Net.Field
{
	// EventOutMFVec2f
	internal sealed class EventOutMFVec2f : global::Vrml.EAI.Field.EventOutMFVec2f
	{
		private OutSlotDelegate outSlotDelegate_;
		private object userData_ = null;
		private Browser browser_ = null;
		private int handle_ = 0;
      
		internal EventOutMFVec2f (Browser browser, int handle)
		{
			browser_ = browser;
			handle_  = handle;
         
			// Kept in a field so the exact delegate passed to RegisterOutSlotInterest is the one
			// later passed to DisposeOutSlotInterest.
			outSlotDelegate_ = new OutSlotDelegate (RaiseEvent);
		}

		override public int Size { get { return browser_.GetFieldSize (handle_); } }

		public override event global::Vrml.EAI.Event.VrmlEventHandler VrmlEvent {
		    add {
		       // Locking keeps the empty-check and the add atomic, so only one registration is
		       // made when subscribers arrive concurrently.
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
                  // Interest is disposed only when neither listener list has entries left.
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
		~EventOutMFVec2f () {
			try {
				// Swallows any exception, since one escaping a finalizer would terminate the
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
			   // Example: count 3 means a 28-byte reply (4 + 3 × 2 × 4), producing three inner
			   // arrays of two floats each.
			   int size = br.ReadInt32 ();
			   Single[][] mfvec2f = new Single[size][];
            for (int i=0; i<size; ++i) {
              mfvec2f[i] = new Single [2];
              mfvec2f[i][0] = br.ReadSingle ();
              mfvec2f[i][1] = br.ReadSingle ();
            }
			   
            return mfvec2f;
         }
         catch (System.IO.IOException ex) {
		      throw new global::Vrml.EAI.ConnectionException (ex.Message);
		   }
      }

      /// <summary>
      /// The caller's outer array must already hold one inner array of length two or more per
      /// vector; nothing is allocated here.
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
			   // The index advances by two per vector, so vector i lands at 2i and 2i+1; with
			   // count 3, vec[0] to vec[5] are filled.
			   int index = 0;
			   for (int i=0; i<size; ++i) {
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
			   // A null reply from the browser is turned into an index error.
			   if (data == null) {
			      throw new System.IndexOutOfRangeException();
			   }
            
		      MemoryStream          ms = new MemoryStream (data);
		      BigEndianBinaryReader br = new BigEndianBinaryReader (ms);
            // The per-element reply has no count prefix: just the x and y floats, 8 bytes.
            Single[] mfvec2f = new Single [2];
            mfvec2f[0] = br.ReadSingle ();
            mfvec2f[1] = br.ReadSingle ();

            return mfvec2f;
         }
         catch (System.IO.IOException ex) {
		      throw new global::Vrml.EAI.ConnectionException(ex.Message);
		   }
      }

      /// <summary>
      /// Fills only col[0] and col[1], leaving any further entries of col untouched.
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
	      // Wrappers are equal when they share a handle, matching GetHashCode, which returns the
	      // handle.
	      return other is EventOutMFVec2f && handle_ == ((EventOutMFVec2f) other).handle_;
	   }
	   
      public bool Equals (EventOutMFVec2f other) {
	      return other != null && handle_ == other.handle_;
	   }
	   
      public override int GetHashCode () {
	      return handle_;
	   }
		
		void RaiseEvent (double timestamp)
		{
			// Separate try blocks mean a failure among the obsolete delegates does not keep
			// VrmlEvent handlers from running; all exceptions are discarded.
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
