/*
 * Lets managed code write a native multi-valued rotation field. SetValue first resizes the native
 * field to the new row count, then writes each row through the single-entry call, then sends once.
 * Set1Value writes one existing entry and sends immediately, so each call produces its own event.
 * Every row must hold at least four floats. Dispose zeroes the handle, after which every member
 * throws InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
    /// <summary>
    /// An implementation based EventInMFRotation to the EAI.
    /// </summary>    
    internal sealed class EventInMFRotation : global::Vrml.EAI.Field.EventInMFRotation, IDisposable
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

        internal EventInMFRotation(InternalNode node, IntPtr field)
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
			// Resizing first makes room for every row 0..Length-1.
			internal_Resize(field_, value.Length);
			for (int i = 0; i < value.Length; i++)
			{
				// Each row needs at least four floats (axis x, y, z and angle), and elements
				// beyond the fourth are ignored. A short row throws after earlier rows are already
				// written to the resized field, and in that case no send takes place.
				if (value[i].Length < 4)
				{
					throw new ArgumentOutOfRangeException("value");
				}
				// Rows are written without sending; the one send follows the loop.
				internal_Set1Value(field_, i, value[i]);
			}
			// A single send after the loop delivers the whole array as one event. For example,
			// three rows lead to one resize, three writes and one send.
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
            // The index must address an existing entry. Set1Value does not resize the field.
            if (index < 0 || index >= internal_GetSize(field_))
            {
                throw new ArgumentOutOfRangeException("index");    
            }
			// The same four-float minimum applies here as in SetValue.
			if (value.Length < 4)
			{
				throw new ArgumentOutOfRangeException("value");
			}
			internal_Set1Value(field_, index, value);
			// Each Set1Value call sends at once, unlike SetValue, which batches its rows behind
			// one send.
			internal_Send(field_);
        }

        #endregion

        #region DllImports to Local (C) library

        // These are _not_ public methods in the official EAI! They are not
        // exposed to the EAI users!

		[DllImport("dotNET_link", EntryPoint="dotNet_Field_Send", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_Send(IntPtr field);
		[DllImport("dotNET_link", EntryPoint="dotNet_MFRotation_Resize", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_Resize(IntPtr field, int numValues);
		[DllImport("dotNET_link", EntryPoint="dotNet_MFRotation_Set1Value", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_Set1Value(IntPtr field, int index, float[] value);
		[DllImport("dotNET_link", EntryPoint="dotNet_MField_GetSize", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern int internal_GetSize(IntPtr field);
        
        #endregion	
	}
}
