/*
 * Root of all field classes: each subclass passes one of these type codes to the internal
 * constructor, and Type returns it unchanged so callers can tell which concrete field interface an
 * instance implements. Codes 1 to 11 are single-valued kinds and 12 to 20 multi-valued ones.
 */
using System;
using Vrml.EAI;

namespace Vrml.EAI.Field
{
	/// <summary>
	/// Base class of VRML field data types
	/// </summary>
	public abstract class BaseField
	{
	    /*
	     * The type of the field values
	     */
	    public const int SFBool           =  1;
	    public const int SFColor          =  2;
	    public const int SFFloat          =  3;
	    public const int SFImage          =  4;
	    public const int SFInt32          =  5;
	    public const int SFNode           =  6;
	    public const int SFRotation       =  7;
	    public const int SFString         =  8;
	    public const int SFTime           =  9;
	    public const int SFVec2f          = 10;
	    public const int SFVec3f          = 11;
	    public const int MFColor          = 12;
	    public const int MFFloat          = 13;
	    public const int MFInt32          = 14;
	    public const int MFNode           = 15;
	    public const int MFRotation       = 16;
	    public const int MFString         = 17;
	    public const int MFTime           = 18;
	    public const int MFVec2f          = 19;
	    public const int MFVec3f          = 20;
	
	    private int fieldType_;

	    /// <summary>
	    /// Get the MFV Type.
	    /// </summary>
	    public int Type
	    {
		get { return fieldType_; }
	    }

	    /// <summary>
	    /// Being internal, this constructor lets only classes in this assembly derive directly from
	    /// BaseField.
	    /// </summary>
	    internal BaseField (int type)
	    {
		fieldType_ = type;
	    }
	}
}
