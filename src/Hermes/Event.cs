/*
 * Frames Hermes events for a stream and rebuilds them on receipt. Send has the virtual AddFields
 * chain serialize the type ID, the sender ID and the subclass fields, then prefixes them with the
 * magic text and the total message size. Receive reads that fixed header, checks the magic and the
 * size, and reads the rest of the body. It then looks the type ID up in the EventType registry,
 * constructs the event and lets the GetFields chain decode the remainder in the same order. The
 * field helpers store numbers big-endian whatever the host order.
 */
namespace Hermes
{
  using System;
	using System.IO;
	using System.Text;
		
		
  
  /// <summary>
  /// Generic message-passing event for Hermes.
  /// </summary>
  internal abstract class Event
  {
    public const Int16 GENERIC_EVENT = 0;

    public abstract EventType Type
    {
      get;
    }

    public Event()
    {
      senderID_ = 0;
    }

    public Int16 SenderID
    {
      get
	{
	  return senderID_;
	}
      set
	{
	  senderID_ = value;
	}
    }
    
    public static Int16 ID
    {
      get
	{
	  return GENERIC_EVENT;
	}
    }
    
    public void Send(Stream stream)
    {
      // Fields are serialized first so that their length is known before the size header is
      // written.
      MemoryStream fields = new MemoryStream();
      BinaryWriter  fieldsWriter = new BinaryWriter( fields );
      AddFields( fieldsWriter );
      fieldsWriter.Flush();

      int occupied = (int) fields.Length;
      // The size counts the whole message including the header; the magic is ASCII, so its char
      // count equals its byte count. With only the 4 bytes of base fields the value is 4 + 4 + 4 =
      // 12.
      int event_size = magic_.Length + sizeof( Int32 ) + occupied;

      MemoryStream message = new MemoryStream( event_size );
      BinaryWriter messageWriter = new BinaryWriter( message );
      messageWriter.Write( magic_.ToCharArray() );
      AddFieldInt( messageWriter, event_size );
      messageWriter.Write( fields.ToArray(), 0, occupied );

      messageWriter.Flush();

      stream.Write( message.ToArray(), 0, event_size );
    }

    static public Event Receive(Stream stream)
    {
      Event eventObj;
      // The fixed header is the magic, the Int32 total size and the Int16 type ID, 10 bytes in
      // all; the type ID belongs here because AddFields writes it first.
      int event_size = magic_.Length + sizeof( Int32 ) +
	sizeof( Int16 );
      Byte[] message = new Byte[ event_size ];
      int occupied = 0, remaining = event_size, actual;
      // Stream.Read may return fewer bytes than asked, so the loop repeats until the header is
      // complete; a result of zero means the peer closed the connection.
      while ( remaining > 0 )
	{
	  actual = stream.Read( message, occupied, remaining );
	  if ( actual <= 0 ) throw new IOException("Connection closed");
	  remaining -= actual;
	  occupied += actual;
	}
      MemoryStream msgStream = new MemoryStream( message );
      BinaryReader  messageReader = new BinaryReader( msgStream );

      // read Magic
      string magic = Encoding.UTF8.GetString( messageReader.ReadBytes( magic_.Length ) );
      if ( magic != magic_ ) throw new IOException("Not a Hermes Event");

      Int32 expected = GetFieldInt( messageReader );
      Int16 id = GetFieldShort( messageReader );
      
      // A size below the header length would make the body count negative. For the 12-byte base
      // message, remaining becomes 2, which is just the sender ID.
      if ( expected < event_size ) throw new IOException("Invalid Hermes Event size");
      remaining = expected - event_size;
      MemoryStream fieldStream = new MemoryStream();
      Byte[] chunk = new Byte[ Math.Min( remaining, 4096 ) ];

      while ( remaining > 0 )
	{
	  actual = stream.Read( chunk, 0, Math.Min( remaining, chunk.Length ) );
	  if ( actual <= 0 ) throw new IOException("Connection closed");
	  fieldStream.Write( chunk, 0, actual );
	  remaining -= actual;
	}
      Byte[] fields = fieldStream.ToArray();

      // The lookup relies on type_HelloEvent_ having registered ID 8. That happens when Event's
      // static fields initialize, no later than this method's first use of magic_. Unknown IDs
      // return null from the Hashtable.
      EventType type = EventType.FindType( id );
      if ( type == null ) throw new IOException("Unknown Hermes Event type");

      eventObj = type.Create();

      msgStream = new MemoryStream( fields );
      messageReader = new BinaryReader( msgStream );

      // This reader starts at the sender ID, matching the order in which AddFields wrote
      // everything after the type ID.
      eventObj.GetFields( messageReader );
      return eventObj;
    }


    protected static void AddFieldUShort(BinaryWriter binWriter, UInt16 i)
    {
      Byte[] bytes = BitConverter.GetBytes( i );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      binWriter.Write( bytes );
    }
    
    protected static void AddFieldShort(BinaryWriter binWriter, Int16 i)
    {
      Byte[] bytes = BitConverter.GetBytes( i );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      binWriter.Write( bytes );
    }
    
    protected static void AddFieldUInt(BinaryWriter binWriter, UInt32 i)
    {
      Byte[] bytes = BitConverter.GetBytes( i );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      binWriter.Write( bytes );
    }
    
    protected static void AddFieldInt(BinaryWriter binWriter, Int32 i)
    {
      Byte[] bytes = BitConverter.GetBytes( i );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      binWriter.Write( bytes );
    }

    protected static void AddFieldFloat(BinaryWriter binWriter, Single f)
    {
      Byte[] bytes = BitConverter.GetBytes( f );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      binWriter.Write( bytes );
    }
    
    protected static void AddFieldDouble(BinaryWriter binWriter, Double d)
    {
      Byte[] bytes = BitConverter.GetBytes( d );
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      binWriter.Write( bytes );
    }
    
    protected static void AddFieldString(BinaryWriter binWriter, String s)
    {
      if ( s == null )
	{
	  // A zero length is the same two bytes in either byte order, so writing it directly matches
	  // what AddFieldUShort would produce.
	  binWriter.Write( (UInt16) 0 );
	  return;
	}
      Byte[] buf = Encoding.UTF8.GetBytes( s );
      AddFieldUShort(binWriter, (UInt16) buf.Length );
      binWriter.Write( buf );
    }

    protected static void AddFieldBool(BinaryWriter binWriter, Boolean b)
    {
      // BinaryWriter writes little-endian, so 0x100 lands as the bytes 0x00 0x01, the big-endian
      // encoding of 1; GetFieldBool treats any nonzero value as true.
      binWriter.Write( b ? (Int16) 0x100 : (Int16) 0 );
    }

    protected static UInt16 GetFieldUShort(BinaryReader binReader)
    {
      Byte[] bytes = binReader.ReadBytes(2);
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      return BitConverter.ToUInt16( bytes, 0 );
    }
    
    protected static Int16 GetFieldShort(BinaryReader binReader)
    {
      Byte[] bytes = binReader.ReadBytes(2);
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      return BitConverter.ToInt16( bytes, 0 );
    }

    protected static UInt32 GetFieldUInt(BinaryReader binReader)
    {
      Byte[] bytes = binReader.ReadBytes(4);
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      return BitConverter.ToUInt32( bytes, 0 );
    }
    
    protected static Int32 GetFieldInt(BinaryReader binReader)
    {
      Byte[] bytes =binReader.ReadBytes(4);
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      return BitConverter.ToInt32( bytes, 0 );
    }

    protected static Single GetFieldFloat(BinaryReader binReader)
    {
      Byte[] bytes = binReader.ReadBytes(4);
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      return BitConverter.ToSingle( bytes, 0 );
    }
    
    protected static Double GetFieldDouble(BinaryReader binReader)
    {
      Byte[] bytes = binReader.ReadBytes(8);
      if ( BitConverter.IsLittleEndian ) Array.Reverse( bytes );
      return BitConverter.ToDouble( bytes, 0 );
    }
    
    protected static String GetFieldString(BinaryReader binReader)
    {
      UInt16 length = GetFieldUShort(binReader);
      if ( length == 0 ) return null;
      byte[] data = binReader.ReadBytes(length);
      return Encoding.UTF8.GetString(data);
    }

    protected static Boolean GetFieldBool(BinaryReader binReader)
    {
      return (binReader.ReadUInt16() != 0);
    }

    protected virtual void AddFields(BinaryWriter binWriter)
    {
      // An event whose Type is null falls back to ID 0 and a warning is printed. The ID must still
      // be written first because Receive reads it as part of the header.
      Int16 typeID = (Type == null ? GENERIC_EVENT : Type.ID);
      if (typeID == GENERIC_EVENT) Console.WriteLine("ERROR: Unknown type in Event::addFields() - did you forget to register your event type ?"); 
      AddFieldShort(binWriter, typeID);
      AddFieldShort(binWriter, senderID_);
    }
    protected virtual void GetFields(BinaryReader binReader)
    {
      // Subclass overrides call this first so that the sender ID is consumed before their own
      // fields.
      senderID_ = GetFieldShort(binReader);
    }

    /// <summary>
    /// Constructing this EventType registers HelloEvent's ID in the global map; without this field
    /// Receive would reject HelloEvent messages.
    /// </summary>
    public static EventType type_HelloEvent_ = new EventType(
      "Hermes::HelloEvent", HelloEvent.TYPE_ID, typeof(HelloEvent));

    private static String magic_ = "HE01";
    private Int16 senderID_;
  }
}
