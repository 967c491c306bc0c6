/*
 * Wraps a native single 32-bit integer field so callers can send it a value through the
 * dotNET_link library. Every member first checks the native handle. After Dispose sets that handle
 * to zero, UserData and SetValue throw InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;
using Vrml;
using Vrml.EAI;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local.Field {
	/// <summary>
	/// <see cref="Vrml.EAI.Field.EventInSFInt32"/> implementation.
	/// </summary>
	internal sealed class EventInSFInt32 :
		global::Vrml.EAI.Field.EventInSFInt32, IDisposable {
		private InternalNode node_ = null;
		private IntPtr field_ = IntPtr.Zero;

		#region internal

		internal EventInSFInt32(
			InternalNode node, IntPtr field) {
			this.node_ = node;
			this.field_ = field;
		}

		/// <summary>
		/// The int is passed by value under the Cdecl convention.
		/// </summary>
		[DllImport("dotNET_link", EntryPoint = "dotNet_SFInt32_SetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_SetValue(
			IntPtr field, int value);
		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Clears references and zeroes the handle. The native field remains.
		/// </summary>
		public void Dispose() {
			this.userData_ = null;
			this.node_ = null;
			this.field_ = IntPtr.Zero;
		}

		#endregion

		#region EventIn

		/// <summary>
		/// A managed-only slot, readable and writable only while the handle is live.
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

		#region EventIn SFInt32

		/// <seealso cref="Vrml.EAI.Field.EventInSFInt32.SetValue"/>
		public override void SetValue(
			System.Int32 value) {
			if (field_ == IntPtr.Zero) {
				throw new InvalidEventInException();
			}

			// Every int value is forwarded unchanged. No range is imposed.
			internal_SetValue(field_, value);
		}
		#endregion
	}
}
