/*
 * Carries a client's greeting: protocol and client strings, a major and minor version, and the
 * user, machine and OS description taken from the environment when the four-argument constructor
 * runs. The parameterless constructor leaves every field null or zero, so Receive can create an
 * instance and fill it through GetFields. The wire ID 8 is bound to this class through
 * Event.type_HelloEvent_.
 */
namespace Hermes
{
	using System;
	using System.IO;

  internal class HelloEvent : Event
  {
    public const Int16 TYPE_ID = 8;
    public static Int16 ID
    {
      get
      {
	return TYPE_ID;
      }
    }

    public override EventType Type
    {
      get
	{
	  return type_HelloEvent_;
	}
    }
    /// <summary>
    /// EventType.Create calls this constructor through reflection; without it Receive could not
    /// construct this type.
    /// </summary>
    public HelloEvent()
    {
    }
    
    public HelloEvent(String protocol, String client,
		      Int16 versionMajor, Int16 versionMinor)
    {
      protocol_ = protocol;
      client_=  client;
      versionMajor_ = versionMajor;
      versionMinor_ = versionMinor;
      user_ = global::System.Environment.UserName;
      host_ = global::System.Environment.MachineName;
      system_ = global::System.Environment.OSVersion.ToString();
    }

    public String Protocol
    {
      get
	{
	  return protocol_;
	}
      set
	{
	  protocol_ = value;
	}
    }
    
    public String Client
    {
      get
	{
	  return client_;
	}
      set
	{
	  client_ = value;
	}
    }

    public Int16 VersionMajor
    {
      get
	{
	  return versionMajor_;
	}
      set
	{
	  versionMajor_ = value;
	}
    }
    
    public Int16 VersionMinor
    {
      get
	{
	  return versionMinor_;
	}
      set
	{
	  versionMinor_ = value;
	}
    }
    
    public String User
    {
      get
	{
	  return user_;
	}
      set
	{
	  user_ = value;
	}
    }
    
    public String Host
    {
      get
	{
	  return host_;
	}
      set
	{
	  host_ = value;
	}
    }
    
    public String System
    {
      get
	{
	  return system_;
	}
      set
	{
	  system_ = value;
	}
    }
    
    protected override void AddFields(BinaryWriter binWriter)
    {
      // The order must match GetFields exactly: base fields, protocol, client, major, minor, user,
      // host, system. With all strings null the fields take 18 bytes, two per value, so the whole
      // message is 26 bytes.
      base.AddFields(binWriter);
      AddFieldString( binWriter, protocol_ );
      AddFieldString( binWriter, client_ );
      AddFieldShort( binWriter, versionMajor_ );
      AddFieldShort( binWriter, versionMinor_ );
      AddFieldString( binWriter, user_ );
      AddFieldString( binWriter, host_ );
      AddFieldString( binWriter, system_ );
    }
    protected override void GetFields(BinaryReader binReader)
    {
      base.GetFields(binReader);
      protocol_ = GetFieldString( binReader );
      client_ = GetFieldString( binReader );
      versionMajor_ = GetFieldShort( binReader );
      versionMinor_ = GetFieldShort( binReader );
      user_ = GetFieldString( binReader );
      host_ = GetFieldString( binReader );
      system_ = GetFieldString( binReader );
    }
    private String protocol_ = null;
    private String client_ = null;
    private Int16 versionMajor_ = 0;
    private Int16 versionMinor_ = 0;
    private String user_ = null;
    private String host_ = null;
    private String system_ = null;
  }
}
