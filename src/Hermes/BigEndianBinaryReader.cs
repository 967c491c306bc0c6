/*
 * Decodes big-endian integers, floats and UInt16-length-prefixed UTF-8 strings from a stream,
 * matching the layout BigEndianBinaryWriter produces. Each fixed-size read fills a fresh buffer
 * with ReadExactly and reverses it on little-endian hosts before BitConverter reads it. A stream
 * that ends early therefore raises EndOfStreamException rather than yielding a partial value.
 */
namespace Hermes
{
	using System;
	using System.Text;
	using System.IO;

	

  internal class BigEndianBinaryReader
  {
    public BigEndianBinaryReader(Stream stream)
    {
      stream_ = stream;
    }
    
    public UInt16 ReadUInt16()
    {
      Byte[] buf = new Byte[2];
      // ReadExactly reads until the buffer is full and throws EndOfStreamException if the stream
      // ends first.
      stream_.ReadExactly( buf, 0, 2 );
      // BitConverter uses host order, so the bytes are flipped here: a wire pair 0x01 0x02 becomes
      // {0x02, 0x01} and decodes as 258.
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      return BitConverter.ToUInt16( buf, 0 );
    }
    
    public Int16 ReadInt16()
    {
      Byte[] buf = new Byte[2];
      stream_.ReadExactly( buf, 0, 2 );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      return BitConverter.ToInt16( buf, 0 );
    }
    
    public UInt32 ReadUInt32()
    {
      Byte[] buf = new Byte[4];
      stream_.ReadExactly( buf, 0, 4 );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      return BitConverter.ToUInt32( buf, 0 );
    }
    
    public Int32 ReadInt32()
    {
      Byte[] buf = new Byte[4];
      stream_.ReadExactly( buf, 0, 4 );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      return BitConverter.ToInt32( buf, 0 );
    }
    
    public Single ReadSingle()
    {
      Byte[] buf = new Byte[4];
      stream_.ReadExactly( buf, 0, 4 );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      return BitConverter.ToSingle( buf, 0 );
    }
    
    public Double ReadDouble()
    {
      Byte[] buf = new Byte[8];
      stream_.ReadExactly( buf, 0, 8 );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      return BitConverter.ToDouble( buf, 0 );
    }

    /// <summary>
    /// Decodes exactly as ReadSingle does.
    /// </summary>
    public Single ReadFloat()
    {
      Byte[] buf = new Byte[4];
      stream_.ReadExactly( buf, 0, 4 );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      return BitConverter.ToSingle( buf, 0 );
    }
    
    public String ReadString()
    {
      UInt16 length = ReadUInt16();
      // A zero length yields null rather than an empty string, so both null and empty strings
      // written by the writer read back as null.
      if ( length == 0 ) return null;
      Byte[] buf = new Byte[length];
      stream_.ReadExactly( buf, 0, length );
      return Encoding.UTF8.GetString( buf );
    }

    public Boolean ReadBoolean()
    {
      return (ReadByte() != 0);
    }

    public Byte ReadByte()
    {
      int b = stream_.ReadByte();
      // Stream.ReadByte signals end of stream with -1, which becomes an exception here instead of
      // a byte value.
      if ( b < 0 ) throw new EndOfStreamException();
      return (Byte) b;
    }

    public Byte[] ReadBytes(int length)
    {
      Byte[] buf = new Byte[length];
      stream_.ReadExactly(buf, 0, length);
      return buf;
    }

    private Stream stream_;
  }
}
