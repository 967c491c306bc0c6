/*
 * Maps Int16 event IDs to a concrete Event class and its public parameterless constructor, so
 * Receive can build an event from a wire ID. Every constructed instance registers itself in one
 * static Hashtable.
 */
namespace Hermes
{
	using System.Collections;
	using System.Reflection;
	using System;

  internal class EventType
  {
    private static Hashtable typeMap_ = new Hashtable();

    private String name_;
    private Int16 ID_;
    private Type type_;
    
    private ConstructorInfo constructorInfo_;
    
    public EventType(String name, Int16 ID, Type type)
    {
      name_ = name;
      ID_ = ID;
      type_ = type;
      constructorInfo_ =
	type_.GetConstructor( Type.EmptyTypes );
      // Add throws on a duplicate ID. Keys are boxed Int16, so lookups must also pass an Int16.
      typeMap_.Add( ID_, this );
    }

    public String Name
    {
      get
	{
	  return name_;
	}
    }
    
    public Int16 ID
    {
      get
	{
	  return ID_;
	}
    }
    
    public Type Type
    {
      get
	{
	  return type_;
	}
    }

    public static EventType FindType( Int16 id )
    {
      return (EventType) typeMap_[ id ] ;
    }

    public Event Create()
    {
      return (Event) constructorInfo_.Invoke(null);
    }
  }
}
