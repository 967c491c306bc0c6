/*
 * Wraps one image output field of a remote browser, identified by an integer handle. GetWidth,
 * GetHeight and GetComponents each fetch a single indexed part of the field and read a 32-bit
 * big-endian integer from it. The GetPixels methods fetch the whole field instead. They skip a
 * fixed 8-byte header and pack each pixel's bytes into one int. Subscriptions follow the same
 * pattern as the other output fields: the browser reports the slot while the VrmlEvent event or
 * the obsolete delegate list has members. RaiseEvent then notifies both lists.
 */
using System;
using System.IO;
using Vrml.EAI.Event;
using Hermes;
using static InstantReality.AEI.Client;

using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Net.Field
{
	internal sealed class EventOutSFImage : global::Vrml.EAI.Field.EventOutSFImage
	{
		public override event VrmlEventHandler VrmlEvent {
			add {
				lock(this) {
					if (vrmlEvent_ == null && onEvent_ == null)
					{
						// The slot is registered only when the first subscriber arrives across
						// both lists.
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

		private Browser		   browser_		 = null;
		private int				handle_		 = 0;
		private OutSlotDelegate outSlotDelegate_;

		internal EventOutSFImage(Browser browser, int handle)
		{
			browser_ = browser;
			handle_ = handle;
			
			// The stored delegate is what both RegisterOutSlotInterest and DisposeOutSlotInterest
			// receive.
			outSlotDelegate_ = RaiseEvent;
		}

		~EventOutSFImage()
		{
			try	{
				// Exceptions are swallowed because one escaping a finalizer would terminate the
				// process.
				browser_.UnregisterField(handle_);
			} catch {}
		}

		public override int GetWidth()
		{
			try {
				// The second argument selects one part of the field: 0 here, 1 in GetHeight and 2
				// in GetComponents. Each part is decoded as one big-endian 32-bit integer.
				byte[] data = browser_.GetFieldValue(handle_, 0);

				MemoryStream ms   = new MemoryStream(data);
				BigEndianBinaryReader reader = new BigEndianBinaryReader(ms);

				return reader.ReadInt32();
			} catch (IOException e) {
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		public override int GetHeight()
		{
			try	{
				byte[] data =  browser_.GetFieldValue(handle_, 1);

				MemoryStream ms   = new MemoryStream(data);
				BigEndianBinaryReader reader = new BigEndianBinaryReader(ms);

				return reader.ReadInt32();
			} catch (IOException e) {
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		public override int GetComponents()
		{
			try {
				byte[] data =  browser_.GetFieldValue(handle_, 2);

				MemoryStream ms   = new MemoryStream(data);
				BigEndianBinaryReader reader = new BigEndianBinaryReader(ms);

				return reader.ReadInt32();
			} catch ( IOException e) {
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		public override int[] GetPixels()
		{
			try {
				byte[] data =  browser_.GetFieldValue(handle_);

				MemoryStream ms   = new MemoryStream(data);
				BigEndianBinaryReader reader = new BigEndianBinaryReader(ms);

				// The header is three 16-bit values followed by two single bytes, eight bytes in
				// all, and pixel data starts right after it. The third 16-bit value and the last
				// header byte are read only to advance the stream.
				int width      = reader.ReadUInt16();
				int height     = reader.ReadUInt16();
				int depth      = reader.ReadUInt16();
				// components is the number of bytes per pixel; each pixel is packed from that many
				// bytes with the first byte most significant.
				int components = reader.ReadByte();
				int unknown    = reader.ReadByte();

				// For example, a width of 4 and a height of 3 gives 12 pixels. With 3 components,
				// that means 36 bytes after the header.
				int count = width * height;
			
				int[] value = new int[count];

				for (int i = 0; i < count; i++)
				{
					int pixel = 0;
					for (int j = 0; j < components; j++)
					{
						// With 3 components and bytes 0x12, 0x34, 0x56 the pixel becomes 0x123456.
						pixel <<= 8;
						// With 4 components, a first byte of 0x80 or more lands in the sign bit,
						// so the stored int is negative.
						pixel |= reader.ReadByte() & 0xff;
					}

					value[i] = pixel;
				}

				return value;
			} 
			catch (IOException e) 
			{
				throw new global::Vrml.EAI.ConnectionException(e.Message);
			}
		}

		public override void GetPixels(int[] pixels)
		{
			try {
				// The field is fetched whole, just as in the array-returning overload.
				byte[] data =  browser_.GetFieldValue(handle_);

				MemoryStream ms   = new MemoryStream(data);
				BigEndianBinaryReader reader = new BigEndianBinaryReader(ms);

				int width      = reader.ReadUInt16();
				int height     = reader.ReadUInt16();
				int depth      = reader.ReadUInt16();
				int components = reader.ReadByte();
				int unknown    = reader.ReadByte();

				int count = width*height;
			
				// The caller's array must hold at least width times height elements. A shorter
				// array throws IndexOutOfRangeException, which is not wrapped as a
				// ConnectionException.
				for (int i = 0; i < count; i++)
				{
					int pixel = 0;
					for (int j = 0; j < components; j++)
					{
						pixel <<= 8;
						pixel |= reader.ReadByte() & 0xff;
					}

					pixels[i] = pixel;
				}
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

				// Interest is released only after this removal leaves both subscriber lists empty.
				if (vrmlEvent_ == null && onEvent_ == null) 
				{
					browser_.DisposeOutSlotInterest(handle_, outSlotDelegate_);
				}
			}
		}

		public override bool Equals(Object other)
		{
			if (!(other is EventOutSFImage))
			{
				return false;
			}
			
			// Equality and GetHashCode both rest on the handle alone.
			return (handle_ == (other as EventOutSFImage).handle_);
		}
		
		public bool Equals(EventOutSFImage other)
		{
			return (other != null && handle_ == other.handle_);
		}
		
		public override int GetHashCode()
		{
			return handle_;
		}

		private void RaiseEvent(double timestamp)
		{
			// Each list has its own try block, so an exception in the obsolete delegates does not
			// stop the VrmlEvent handlers. A throw still skips the later handlers within the same
			// list.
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
