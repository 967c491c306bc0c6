/*
 * Wraps one 32-bit integer output field of a remote browser, identified by an integer handle.
 * GetValue asks the browser for the field's bytes on every call and decodes a big-endian integer.
 * Change notification uses two subscriber lists, the VrmlEvent event and the obsolete delegate
 * list. The browser reports the slot only while at least one of these lists is non-empty. Each
 * report calls RaiseEvent, which passes the timestamp and UserData on to both lists.
 */
using System;
using System.IO;
using Vrml.EAI.Event;
using Hermes;
using static InstantReality.AEI.Client;

using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Net.Field
{
	internal sealed class EventOutSFInt32 : global::Vrml.EAI.Field.EventOutSFInt32
	{
		public override event VrmlEventHandler VrmlEvent {
			add {
				lock(this) {
					// Because both lists are checked before adding, registration happens once, for
					// the first subscriber in either list.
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

					// Disposal waits until the last handler has left both lists. Removing the
					// final VrmlEvent handler keeps the slot alive while obsolete delegates
					// remain.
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

		internal EventOutSFInt32(Browser browser, int handle)
		{
			browser_ = browser;
			handle_ = handle;
			
			// The same stored delegate instance is passed to the browser when registering and when
			// disposing.
			outSlotDelegate_ = RaiseEvent;
		}

		~EventOutSFInt32()
		{
			try	{
				// Any exception is ignored, since one escaping a finalizer would terminate the
				// process.
				browser_.UnregisterField(handle_);
			} catch {}
		}

		public override int GetValue()
		{
			try	{
				byte[]	data           = browser_.GetFieldValue(handle_);

				MemoryStream ms = new MemoryStream(data);
				BigEndianBinaryReader reader = new BigEndianBinaryReader(ms);

				// Only the first four bytes are decoded, most significant byte first. An
				// IOException is rethrown as a ConnectionException.
				return reader.ReadInt32();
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
			if (!(other is EventOutSFInt32))
			{
				return false;
			}
			
			// Two wrappers are equal when they share a handle, which matches GetHashCode returning
			// that handle.
			return (handle_ == (other as EventOutSFInt32).handle_);
		}

		public bool Equals(EventOutSFInt32 other)
		{
			return (other != null && handle_ == other.handle_);
		}

		public override int GetHashCode()
		{
			return handle_;
		}

		private void RaiseEvent(double timestamp)
		{
			// The two lists are invoked in separate try blocks, so a failure among the obsolete
			// delegates never prevents the VrmlEvent handlers from running.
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
