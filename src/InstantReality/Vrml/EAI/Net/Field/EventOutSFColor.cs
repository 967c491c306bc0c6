/*
 * Wraps one colour output field of a remote browser, identified by an integer handle. Each read
 * fetches the field's bytes from the browser and decodes them as three big-endian floats. Change
 * notifications reach two subscriber lists, the VrmlEvent event and the obsolete delegate list.
 * The browser is told to report the slot when the first subscriber joins either list. It is told
 * to stop once both lists are empty again. The browser calls RaiseEvent with the event timestamp,
 * and the user data set through UserData is attached to each notification.
 */
using System;
using System.IO;
using Vrml.EAI.Event;
using static InstantReality.AEI.Client;

using Vrml.EAI.Field;
using Hermes;

namespace InstantReality.Vrml.EAI.Net.Field 
{
	internal sealed class EventOutSFColor : global::Vrml.EAI.Field.EventOutSFColor
	{
		public override event VrmlEventHandler VrmlEvent {
			add {
				lock(this) {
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

					// The check runs after the removal, so interest is dropped only when this
					// handler was the last one in both lists. Obsolete delegates that are still
					// attached keep the slot registered.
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

		internal EventOutSFColor(Browser browser, int handle)
		{
			browser_ = browser;
			handle_ = handle;
			
			// RaiseEvent is captured once as a delegate so that registration and disposal hand the
			// browser the same instance.
			outSlotDelegate_ = RaiseEvent;
		}

		~EventOutSFColor()
		{
			try	{
				// UnregisterField may fail, for example when the connection is already gone. Any
				// exception escaping a finalizer would end the process, so failures are ignored.
				browser_.UnregisterField(handle_);
			} catch {}
		}

		public override float[] GetValue()
		{
			try	{
				byte[]	data = browser_.GetFieldValue(handle_);

				MemoryStream ms   = new MemoryStream(data);
				BigEndianBinaryReader reader = new BigEndianBinaryReader(ms);
				float[] value = new float[3];

				// The components are read in order, so the first four bytes become value[0], the
				// next four value[1] and the last four value[2]. The data must therefore hold at
				// least twelve bytes.
				value[0] = reader.ReadSingle();
				value[1] = reader.ReadSingle();
				value[2] = reader.ReadSingle();

				return value;
			} catch (IOException e) {
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		public override void GetValue(float[] vec)
		{
			try
			{
				byte[]	data = browser_.GetFieldValue(handle_);

				MemoryStream ms   = new MemoryStream(data);
				BigEndianBinaryReader reader = new BigEndianBinaryReader(ms);

				// The caller's array is filled in place and must have at least three elements. A
				// shorter array throws IndexOutOfRangeException, which is not wrapped as a
				// ConnectionException.
				vec[0] = reader.ReadSingle();
				vec[1] = reader.ReadSingle();
				vec[2] = reader.ReadSingle();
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
			if (!(other is EventOutSFColor))
			{
				return false;
			}
			
			// Equality depends only on the handle, so two wrappers created for the same field
			// compare equal and share the hash code from GetHashCode.
			return (handle_ == (other as EventOutSFColor).handle_);
		}

		public bool Equals(EventOutSFColor other)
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
				// The obsolete delegates receive a VrmlEvent carrying this field. The VrmlEvent
				// handlers receive this field as the sender plus separate event arguments.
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
