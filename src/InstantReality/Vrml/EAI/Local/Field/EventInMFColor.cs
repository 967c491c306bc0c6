/*
 * Lets managed code write a native multi-valued colour field. SetValue has the native side
 * allocate storage for the number of rows, copies each row's three floats into that storage in
 * turn, and then sends the field once. Set1Value overwrites a single existing entry by index.
 * Every member first checks the native handle, and Dispose sets that handle to zero, so any use
 * after Dispose throws InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
    /// <summary>
    /// An implementation based EventInMFColor to the EAI.
    /// </summary>    
    internal sealed class EventInMFColor : global::Vrml.EAI.Field.EventInMFColor, IDisposable
    {
        #region Fields

        /// <summary>
        /// Opaque value kept for the caller. Nothing in this class reads it except the property
        /// getter.
        /// </summary>
        private object userData_ = null;
        private InternalNode node_;
		/// <summary>
		/// Native field handle. A zero value marks the wrapper as disposed, and each member tests
		/// for it before doing any work.
		/// </summary>
		private IntPtr field_;

        #endregion

        #region Constructor

        internal EventInMFColor(InternalNode node, IntPtr field)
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
        public override void SetValue(float[][] value)
        {
			if (field_ == IntPtr.Zero)
			{
				throw new global::Vrml.EAI.Field.InvalidEventInException();
			}
			
            // The native call returns a pointer to storage for GetLength(0) colours, which on a
            // jagged array is the row count. The loop below writes forward through this pointer.
            IntPtr pointer = internal_SetValue(field_, value.GetLength(0));
			for (int i = 0; i < value.GetLength(0); i++)
			{
				// Each component must lie in [0,1]. A row such as {0.5, 1.2, 0} throws at the
				// second check. A row shorter than three elements throws IndexOutOfRangeException
				// from the array access instead.
				if (value[i][0] < 0 || value[i][0] > 1){throw new ArgumentOutOfRangeException("value");}
				if (value[i][1] < 0 || value[i][1] > 1){throw new ArgumentOutOfRangeException("value");}
				if (value[i][2] < 0 || value[i][2] > 1){throw new ArgumentOutOfRangeException("value");}
				
                // Only the first three floats of a row are copied, so any extra elements in that
                // row are ignored.
                Marshal.Copy(value[i], 0, pointer, 3);
				// Moves on by 12 bytes, which is three 4-byte floats per colour. For example, row
				// 2 is written at base + 24.
				pointer = new IntPtr(pointer.ToInt64() + 12);
			}
            // Sending only after every row has been copied delivers the whole new value as one
            // event.
            internal_Send(field_);
        }

        /// <summary>
        /// Set1Value
        /// </summary>
        public override void Set1Value(int index, float[] value)
        {
			if (field_ == IntPtr.Zero)
			{
				throw new global::Vrml.EAI.Field.InvalidEventInException();
			}
            // The index is checked against the field's current native size, so Set1Value can
            // replace an entry but cannot grow the field.
            if (index < 0 || index >= internal_GetSize(field_))
            {
                throw new ArgumentOutOfRangeException("index");    
            }
            // The same [0,1] rule that SetValue applies to each row is applied here to the single
            // colour.
            if (value[0] < 0 || value[0] > 1){throw new ArgumentOutOfRangeException("value");}
            if (value[1] < 0 || value[1] > 1){throw new ArgumentOutOfRangeException("value");}
            if (value[2] < 0 || value[2] > 1){throw new ArgumentOutOfRangeException("value");}
			    
			internal_Set1Value(field_, index, value);
        }

        #endregion

        #region DllImports to Local (C) library

        // These are _not_ public methods in the official EAI! They are not
        // exposed to the EAI users!

		[DllImport("dotNET_link", EntryPoint="dotNet_MFColor_SetValue", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr internal_SetValue(IntPtr field, int numValues);
		[DllImport("dotNET_link", EntryPoint="dotNet_Field_Send", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_Send(IntPtr field);
		[DllImport("dotNET_link", EntryPoint="dotNet_MField_GetSize", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern int internal_GetSize(IntPtr field);
		[DllImport("dotNET_link", EntryPoint="dotNet_MFColor_Set1Value", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_Set1Value(IntPtr field, int index, float[] value);
        
        #endregion	
	}
}
