/*
 * Lets managed code write a native multi-valued float field. SetValue hands the whole array and
 * its length to the native library in one call. Set1Value replaces one existing element after
 * checking the index against the current native size. A zeroed handle, set by Dispose, makes every
 * member throw InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
    /// <summary>
    /// An implementation based EventInMFFloat to the EAI.
    /// </summary>    
    internal sealed class EventInMFFloat : global::Vrml.EAI.Field.EventInMFFloat, IDisposable
    {
        #region Fields

        /// <summary>
        /// Opaque value kept for the caller. Only the property accessors touch it.
        /// </summary>
        private object userData_ = null;
        private InternalNode node_;
		/// <summary>
		/// Native field handle. Zero after Dispose, and checked at the start of every member.
		/// </summary>
		private IntPtr field_;

        #endregion

        #region Constructor

        internal EventInMFFloat(InternalNode node, IntPtr field)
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
        public override void SetValue(float[] value)
        {
			if (field_ == IntPtr.Zero)
			{
				throw new global::Vrml.EAI.Field.InvalidEventInException();
			}
			// The array is passed with no per-element checks. A null array throws
			// NullReferenceException at value.Length, before any native call is made.
			internal_SetValue(field_, value.Length, value);
        }

        /// <summary>
        /// Set1Value
        /// </summary>
        public override void Set1Value(int index, float value)
        {
			if (field_ == IntPtr.Zero)
			{
				throw new global::Vrml.EAI.Field.InvalidEventInException();
			}
            // The index must address an existing element, for example 0..4 when the native size is
            // 5. Set1Value therefore never resizes the field.
            if (index < 0 || index >= internal_GetSize(field_))
            {
                throw new ArgumentOutOfRangeException("index");    
            }
			    
			// Only the single element is passed to the native library. No separate send is issued
			// from this class.
			internal_Set1Value(field_, index, value);
        }

        #endregion

        #region DllImports to Local (C) library

        // These are _not_ public methods in the official EAI! They are not
        // exposed to the EAI users!

		[DllImport("dotNET_link", EntryPoint="dotNet_MFFloat_SetValue", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_SetValue(IntPtr field, int numValues, float[] value);
		[DllImport("dotNET_link", EntryPoint="dotNet_MField_GetSize", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern int internal_GetSize(IntPtr field);
		[DllImport("dotNET_link", EntryPoint="dotNet_MFFloat_Set1Value", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_Set1Value(IntPtr field, int index, float value);
        
        #endregion	
	}
}
