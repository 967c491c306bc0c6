/*
 * Lets managed code write a native multi-valued node field. Each managed node is converted to its
 * native handle after checks that it is a local node, is still alive, and belongs to the same
 * browser as the node that owns this field. A null entry becomes a zero handle, and a null array
 * clears the field. Any cast failure is reported as InvalidNodeException. Dispose zeroes the field
 * handle, after which every member throws InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;

namespace InstantReality.Vrml.EAI.Local.Field
{
    /// <summary>
    /// An implementation based EventInMFNode to the EAI.
    /// </summary>    
    internal sealed class EventInMFNode : global::Vrml.EAI.Field.EventInMFNode, IDisposable
    {
        #region Fields

        /// <summary>
        /// Opaque value kept for the caller. Only the property accessors touch it.
        /// </summary>
        private object userData_ = null;
        /// <summary>
        /// Owning node. Its browser_ is compared with each incoming node's browser.
        /// </summary>
        private InternalNode node_;
		/// <summary>
		/// Native field handle. Zero after Dispose.
		/// </summary>
		private IntPtr field_;

        #endregion

        #region Constructor

        internal EventInMFNode(InternalNode node, IntPtr field)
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
        /// <param name="nodes"></param>
        public override void SetValue(global::Vrml.EAI.Node[] nodes)
        {
            try
			{
				if (field_ == IntPtr.Zero)
				{
					throw new global::Vrml.EAI.Field.InvalidEventInException();
				}
				// A null array is sent to the native library as count 0 with a null array, which
				// means an empty value.
				if (nodes == null)
				{
					internal_SetValue(field_, 0, null);
				}
				else
				{
					int numValues = nodes.Length;
					// Native handles are collected in the same order as the input array. A null
					// entry maps to IntPtr.Zero.
					IntPtr[] ptrs = new IntPtr[numValues];
					for (int i = 0; i < numValues; i++)
					{
						IntPtr ptr;
						if (nodes[i] == null)
						{
							ptr = IntPtr.Zero;
						}
						else
						{
							// Casting to the local Node type means a node from another
							// implementation raises InvalidCastException. The catch below turns
							// that into InvalidNodeException.
							InternalNode inode = ((Vrml.EAI.Local.Node)nodes[i]).internalNode_;
							// This rejects a node whose Node wrapper has been disposed, since its
							// internalNode_ is null, and a node created by a different browser.
							if (inode == null || inode.browser_ != node_.browser_)
							{
								throw new global::Vrml.EAI.InvalidNodeException();
							}
							ptr = inode.node_;
							// A zero handle means the InternalNode itself has been disposed.
							if (ptr == IntPtr.Zero)
							{
								throw new global::Vrml.EAI.InvalidNodeException();
							}
						}
						ptrs[i] = ptr;
					}
					// The native call comes only after every entry has passed its checks. One bad
					// entry therefore throws before anything is written.
					internal_SetValue(field_, numValues, ptrs);
				}
			}
			catch (InvalidCastException)
			{
				// Any failed cast inside the try block surfaces to the caller as
				// InvalidNodeException.
				throw new global::Vrml.EAI.InvalidNodeException();
			}
        }

        /// <summary>
        /// Set1Value
        /// </summary>
        public override void Set1Value(int index, global::Vrml.EAI.Node node)
        {
			if (field_ == IntPtr.Zero)
			{
				throw new global::Vrml.EAI.Field.InvalidEventInException();
			}
            // The index is checked before node validation, so an out-of-range index throws
            // ArgumentOutOfRangeException even when the node is also invalid.
            if (index < 0 || index >= internal_GetSize(field_))
            {
                throw new ArgumentOutOfRangeException("index");    
            }

            try
            {
				IntPtr ptr;
				// Passing null writes a zero handle into the chosen slot.
				if (node == null)
				{
					ptr = IntPtr.Zero;
				}
				else
				{
					// The same cast, liveness and same-browser checks as in SetValue are applied
					// here.
					InternalNode inode = ((Vrml.EAI.Local.Node)node).internalNode_;
					if (inode == null || inode.browser_ != node_.browser_)
					{
						throw new global::Vrml.EAI.InvalidNodeException();
					}
					ptr = inode.node_;
					if (ptr == IntPtr.Zero)
					{
						throw new global::Vrml.EAI.InvalidNodeException();
					}
				}
				// The native call is reached only after the node has passed every check.
				internal_Set1Value(field_, index, ptr);
            }
            catch (InvalidCastException)
            {
                throw new global::Vrml.EAI.InvalidNodeException();
            }
        }

        #endregion

        #region DllImports to Local (C) library

        // These are _not_ public methods in the official EAI! They are not
        // exposed to the EAI users!

		[DllImport("dotNET_link", EntryPoint="dotNet_MFNode_SetValue", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_SetValue(IntPtr field, int numValues, IntPtr[] value);
		[DllImport("dotNET_link", EntryPoint="dotNet_MField_GetSize", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern int internal_GetSize(IntPtr field);
		[DllImport("dotNET_link", EntryPoint="dotNet_MFNode_Set1Value", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		private static extern void internal_Set1Value(IntPtr field, int index, IntPtr value);
        
        #endregion	
	}
}
