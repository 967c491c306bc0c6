/*
 * Encodes values in big-endian order onto a stream, producing the layout BigEndianBinaryReader
 * expects. Multi-byte values come from BitConverter and are reversed on little-endian hosts, and
 * strings carry a UInt16 byte-count prefix.
 */
namespace Hermes
{
	using System;
	using System.Text;
	using System.IO;

  internal class BigEndianBinaryWriter
  {
    public BigEndianBinaryWriter(Stream stream)
    {
      stream_ = stream;
    }

    public void Write(Boolean b)
    {
      Byte[] buf = new Byte[1];
      buf[0] = (byte) (b ? 1 : 0);
      stream_.Write(buf, 0, 1);
    }

    public void Write(Byte b)
    {
      Byte[] buf = new Byte[1];
      buf[0] = b;
      stream_.Write(buf, 0, 1);
    }

    /// <summary>
    /// Writes raw bytes with no length prefix, so the reader must already know the count to pass to
    /// ReadBytes.
    /// </summary>
    public void Write(Byte[] data)
    {
      stream_.Write(data, 0, data.Length);
    }

    public void Write(UInt16 i)
    {
      Byte[] buf = BitConverter.GetBytes( i );
      // On a little-endian host 258 comes back as {0x02, 0x01} and is reversed to {0x01, 0x02}.
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      stream_.Write( buf, 0, 2 );
    }

    public void Write(Int16 i)
    {
      Byte[] buf = BitConverter.GetBytes( i );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      stream_.Write( buf, 0, 2 );
    }

    public void Write(UInt32 i)
    {
      Byte[] buf = BitConverter.GetBytes( i );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      stream_.Write( buf, 0, 4 );
    }

    public void Write(Int32 i)
    {
      Byte[] buf = BitConverter.GetBytes( i );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      stream_.Write( buf, 0, 4 );
    }

    public void Write(Single f)
    {
      Byte[] buf = BitConverter.GetBytes( f );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      stream_.Write( buf, 0, 4 );
    }

    public void Write(Double d)
    {
      Byte[] buf = BitConverter.GetBytes( d );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( buf );
      stream_.Write( buf, 0, 8 );
    }
    
    public void Write(String s)
    {
      if ( s == null )
	{
	  // Null is written as a bare zero length with no payload, the same bytes an empty string
	  // produces.
	  Write( (UInt16) 0 );
	  return;
	}
      Byte[] buf = Encoding.UTF8.GetBytes( s );
      // The prefix counts UTF-8 bytes, not characters, and is cast to UInt16, so it can describe
      // at most 65535 bytes.
      Write( (UInt16) buf.Length );
      stream_.Write( buf, 0, buf.Length );
    }

    private Stream stream_;
  }
}
