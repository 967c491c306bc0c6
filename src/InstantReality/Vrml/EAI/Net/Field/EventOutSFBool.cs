/*
 * Wraps one boolean output field of a remote browser, identified by an integer handle. Callers can
 * read the field's current value or subscribe to its changes. Subscribers are kept in two lists,
 * the VrmlEvent event and the obsolete delegate list. The browser is asked to report the slot only
 * while at least one of those lists is non-empty. When the browser reports a change it calls
 * RaiseEvent with a timestamp, and that method notifies both lists.
 */
using System;
using System.IO;
using Vrml.EAI.Event;
using static InstantReality.AEI.Client;

using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Net.Field
{
	internal sealed class EventOutSFBool : global::Vrml.EAI.Field.EventOutSFBool
	{
		public override event VrmlEventHandler VrmlEvent {
			add {
				lock(this) {
					// Interest is registered only when the first subscriber arrives across both
					// lists, so adding more handlers never registers the slot a second time.
					if (vrmlEvent_ == null && onEvent_ == null)
					{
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

		internal EventOutSFBool(Browser browser, int handle)
		{
			browser_ = browser;
			handle_ = handle;
			
			// The same stored delegate instance is passed to both RegisterOutSlotInterest and
			// DisposeOutSlotInterest.
			outSlotDelegate_ = RaiseEvent;
		}

		~EventOutSFBool()
		{
			// Exceptions are swallowed here because an exception that escapes a finalizer
			// terminates the process.
			try	{
				browser_.UnregisterField(handle_);
			} catch {}
		}

		public override bool GetValue()
		{
			try	{
				byte[]	data = browser_.GetFieldValue(handle_);
				
				// Any non-zero first byte reads as true. An empty array throws
				// IndexOutOfRangeException, which is not turned into a ConnectionException.
				return (data[0] != 0);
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

				if (vrmlEvent_ == null && onEvent_ == null) 
				{
					browser_.DisposeOutSlotInterest(handle_, outSlotDelegate_);
				}
			}
		}

		public override bool Equals(Object other)
		{
			if (!(other is EventOutSFBool))
			{
				return false;
			}
			
			return (handle_ == (other as EventOutSFBool).handle_);
		}
		
		public bool Equals(EventOutSFBool other)
		{
			return (other != null && handle_ == other.handle_);
		}
		
		public override int GetHashCode()
		{
			return handle_;
		}

		private void RaiseEvent(double timestamp)
		{
			// Each list is invoked inside its own try block, so a throwing obsolete delegate does
			// not stop the VrmlEvent handlers. Within a single list, however, a throw skips that
			// list's remaining handlers.
			try 
			{
				if (onEvent_ != null)
				{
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
