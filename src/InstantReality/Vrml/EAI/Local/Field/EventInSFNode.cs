/*
 * Wraps a native single node field so a scene node can be sent to it. SetValue maps the managed
 * node to its native pointer, and null maps to IntPtr.Zero. It rejects nodes of another type,
 * nodes without a native handle, and nodes owned by a different browser than this field's owner. A
 * failed cast is turned into InvalidNodeException, so callers see that one exception for every bad
 * node.
 */
using System;
using System.Runtime.InteropServices;
using Vrml;
using Vrml.EAI;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local.Field {
	/// <summary>
	/// <see cref="Vrml.EAI.Field.EventInSFNode"/> implementation.
	/// </summary>
	internal sealed class EventInSFNode :
		global::Vrml.EAI.Field.EventInSFNode, IDisposable {
		private InternalNode node_ = null;
		private IntPtr field_ = IntPtr.Zero;

		#region internal

		internal EventInSFNode(
			InternalNode node, IntPtr field) {
			this.node_ = node;
			this.field_ = field;
		}

		[DllImport("dotNET_link", EntryPoint = "dotNet_SFNode_SetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_SetValue(
			IntPtr field, IntPtr value);
		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Also drops node_, which SetValue needs for the browser comparison. The handle check runs
		/// first, so a disposed object throws before node_ is read.
		/// </summary>
		public void Dispose() {
			this.userData_ = null;
			this.node_ = null;
			this.field_ = IntPtr.Zero;
		}

		#endregion

		#region EventIn

		/// <summary>
		/// Managed-only data, never sent to native code.
		/// </summary>
		private object userData_ = null;

		/// <seealso cref="Vrml.EAI.Field.EventIn.UserData"/>
		public override object UserData {
			get {
				if (this.field_ == IntPtr.Zero) {
					throw new InvalidEventInException();
				}
				return this.userData_;
			}
			set {
				if (this.field_ == IntPtr.Zero) {
					throw new InvalidEventInException();
				}
				this.userData_ = value;
			}
		}

		#endregion

		#region EventIn SFNode

		/// <seealso cref="Vrml.EAI.Field.EventInSFNode.SetValue"/>
		public override void SetValue(
			global::Vrml.EAI.Node node) {
			// Only InvalidCastException is caught here. InvalidEventInException and
			// InvalidNodeException thrown inside propagate unchanged.
			try {
				if (field_ == IntPtr.Zero) {
					throw new InvalidEventInException();
				}

				IntPtr ptr;
				// A null node sends a zero pointer, which is how this field is given no node.
				if (node == null) {
					ptr = IntPtr.Zero;
				} else {
					// Throws InvalidCastException for any Vrml.EAI.Node that is not this
					// implementation's Node type.
					InternalNode internalNode =
						((Node)node).internalNode_;
					// A node from a different browser is rejected even if its native handle is
					// valid.
					if (internalNode == null ||
						internalNode.browser_ != node_.browser_) {
						throw new InvalidNodeException();
					}
					ptr = internalNode.node_;
					// A node whose native handle has been zeroed counts as invalid.
					if (ptr == IntPtr.Zero) {
						throw new InvalidNodeException();
					}
				}

				internal_SetValue(field_, ptr);
			} catch (InvalidCastException) {
				throw new InvalidNodeException();
			}
		}
		#endregion
	}
}
