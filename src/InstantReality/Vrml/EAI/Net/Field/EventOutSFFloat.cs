/*
 * Wraps one single-precision float output field of a remote browser, identified by an integer
 * handle. GetValue fetches the field's bytes each time it is called and decodes a big-endian
 * float. Subscribers can join the VrmlEvent event or the obsolete delegate list. The browser is
 * asked to report the slot while either list has members. Each report arrives through RaiseEvent
 * together with its timestamp.
 */
using System;
using System.IO;
using Vrml.EAI.Event;
using static InstantReality.AEI.Client;

using Vrml.EAI.Field;
using Hermes;

namespace InstantReality.Vrml.EAI.Net.Field
{
	internal sealed class EventOutSFFloat : global::Vrml.EAI.Field.EventOutSFFloat
	{
		public override event VrmlEventHandler VrmlEvent {
			add {
				lock(this) {
					if (vrmlEvent_ == null && onEvent_ == null)
					{
						// Both lists are tested, so the slot is registered only for the very first
						// subscriber, whichever list it joins.
						browser_.RegisterOutSlotInterest(handle_, outSlotDelegate_);
					}

					vrmlEvent_ += value;
				}
			}

			remove {
				lock (this) 
				{
					vrmlEvent_ -= value;

					if (vrmlEvent_ == null && onEvent_ == null) 
					{
						browser_.DisposeOutSlotInterest(handle_, outSlotDelegate_);
					}
				}
			}
		}

		private event VrmlEventHandler vrmlEvent_;

		public override Object UserData {
			get {
				return userData_;
			}
			set {
				userData_ = value;
			}
		}

		[Obsolete]
		private event VrmlEventDelegate onEvent_;
		private Object userData_ = null;

		private Browser browser_ = null;
		private int handle_ = 0;
		private OutSlotDelegate outSlotDelegate_;

		internal EventOutSFFloat(Browser browser, int handle)
		{
			browser_ = browser;
			handle_ = handle;
			
			// Keeping this delegate in a field lets the add and remove paths pass the browser one
			// and the same callback.
			outSlotDelegate_ = RaiseEvent;
		}

		~EventOutSFFloat()
		{
			try	{
				// The finalizer ignores every exception, since one escaping a finalizer would
				// terminate the process.
				browser_.UnregisterField(handle_);
			} catch {}
		}

		public override float GetValue()
		{
			try	{
				byte[]	data         = browser_.GetFieldValue(handle_);
				MemoryStream ms      = new MemoryStream(data);
				BigEndianBinaryReader reader  = new BigEndianBinaryReader(ms);

				// Only the first four bytes are read. An IOException from the fetch or the read is
				// rethrown as a ConnectionException with the same message.
				return reader.ReadFloat();
			} catch (IOException e) {
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		[Obsolete]
		public override void AddVrmlEventDelegate(VrmlEventDelegate vrmlEventDelegate)
		{
			lock(this) {
				if (vrmlEvent_ == null && onEvent_ == null)
				{
					browser_.RegisterOutSlotInterest(handle_, outSlotDelegate_);
				}

				onEvent_ += vrmlEventDelegate;
			}
		}
		
		[Obsolete]
		public override void RemoveVrmlEventDelegate(VrmlEventDelegate vrmlEventDelegate)
		{
			lock (this) {
				onEvent_ -= vrmlEventDelegate;

				// Interest is given up only after the removal leaves both this list and the
				// VrmlEvent list empty.
				if (vrmlEvent_ == null && onEvent_ == null) 
				{
					browser_.DisposeOutSlotInterest(handle_, outSlotDelegate_);
				}
			}
		}

		public override bool Equals(Object other)
		{
			if (!(other is EventOutSFFloat))
			{
				return false;
			}
			
			// Wrappers are equal exactly when their handles match, and GetHashCode returns the
			// handle, which keeps the two consistent.
			return (handle_ == (other as EventOutSFFloat).handle_);
		}
		
		public bool Equals(EventOutSFFloat other)
		{
			return (other != null && handle_ == other.handle_);
		}
		
		public override int GetHashCode()
		{
			return handle_;
		}

		private void RaiseEvent(double timestamp)
		{
			try 
			{
				if (onEvent_ != null)
				{
					// A throwing obsolete delegate is ignored and the VrmlEvent handlers still
					// run, because each list has its own try block.
					onEvent_(new VrmlEvent(this, timestamp, userData_));
				}
			} 
			catch {}; // Ignore all errors

			try 
			{
				if (vrmlEvent_ != null)
				{
					vrmlEvent_(this, new VrmlEventArgs(timestamp, userData_));
				}
			} 
			catch {}; // Ignore all errors
		}
	}
}
