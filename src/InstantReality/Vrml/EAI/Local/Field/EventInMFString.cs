/*
 * Lets managed code write a native multi-valued string field. SetValue hands the array and its
 * length to the native library, where strings are marshalled as Unicode. Set1Value checks the
 * index against the current native size and rejects a null string before writing one entry.
 * Dispose zeroes the handle, after which every member throws InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
    /// <summary>
    /// An implementation based EventInMFString to the EAI.
    /// </summary>    
    internal sealed class EventInMFString : global::Vrml.EAI.Field.EventInMFString, IDisposable
    {
        #region Fields

        /// <summary>
        /// Opaque value kept for the caller. Only the property accessors touch it.
        /// </summary>
        private object userData_ = null;
        private InternalNode node_;
		/// <summary>
		/// Native field handle. Zero after Dispose.
		/// </summary>
		private IntPtr field_;

        #endregion

        #region Constructor

        internal EventInMFString(InternalNode node, IntPtr field)
        {
            node_  = node;
			field_ = field;
        }

        #endregion

        #region Properties

		/// <summary>
		/// UserData
		/// </summary>
        public override object UserData
        {
			// Strange, not specified by EAI ...
            get 
			{
				if (field_ == IntPtr.Zero)
				{
					throw new global::Vrml.EAI.Field.InvalidEventInException();
				}
				return userData_;
			}
            set 
			{
				if (field_ == IntPtr.Zero)
				{
					throw new global::Vrml.EAI.Field.InvalidEventInException();
				}
				userData_ = value;
			}
        }

        #endregion

        #region Methods

        /// <summary>
        /// Dispose (IDisposable).
        /// </summary>
        public void Dispose()
        {
            userData_ = null;
            node_     = null;
			field_    = IntPtr.Zero;
        }

        /// <summary>
        /// SetValue
        /// </summary>
        /// <param name="value"></param>
        public override void SetValue(string[] value)
        {
			if (field_ == IntPtr.Zero)
			{
				throw new global::Vrml.EAI.Field.InvalidEventInException();
			}
			// A null array throws NullReferenceException at value.Length. Null elements inside the
			// array are not checked here.
			internal_SetValue(field_, value.Length, value);
        }

        /// <summary>
        /// Set1Value
        /// </summary>
        public override void Set1Value(int index, string value)
        {
			if (field_ == IntPtr.Zero)
			{
				throw new global::Vrml.EAI.Field.InvalidEventInException();
			}
            // The index is checked before the value. With a bad index and a null string, the
            // exception is ArgumentOutOfRangeException.
            if (index < 0 || index >= internal_GetSize(field_))
            {
                throw new ArgumentOutOfRangeException("index");    
            }
            // A null string is rejected with NullReferenceException rather than
            // ArgumentNullException.
            if (value == null)
            {
                throw new NullReferenceException("value");    
            }
			// The string is marshalled as Unicode because the DllImport declares CharSet.Unicode.
			internal_Set1Value(field_, index, value);
        }

        #endregion

        #region DllImports to Local (C) library

        // These are _not_ public methods in the official EAI! They are not
        // exposed to the EAI users!

		[DllImport("dotNET_link", EntryPoint="dotNet_MFString_SetValue", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_SetValue(IntPtr field, int numValues, string[] value);
		[DllImport("dotNET_link", EntryPoint="dotNet_MField_GetSize", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern int internal_GetSize(IntPtr field);
		[DllImport("dotNET_link", EntryPoint="dotNet_MFString_Set1Value", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_Set1Value(IntPtr field, int index, string value);
        
        #endregion	
	}
}
