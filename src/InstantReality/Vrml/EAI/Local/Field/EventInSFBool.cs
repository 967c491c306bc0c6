/*
 * Wraps a native single boolean field so callers can send it a new value through the dotNET_link
 * library. Every member first checks the native handle. After Dispose sets that handle to zero,
 * UserData and SetValue throw InvalidEventInException. UserData is a managed-only slot carried
 * with the object.
 */
using System;
using System.Runtime.InteropServices;
using Vrml;
using Vrml.EAI;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local.Field {
	/// <summary>
	/// <see cref="Vrml.EAI.Field.EventInSFBool"/> implementation.
	/// </summary>
	internal sealed class EventInSFBool :
		global::Vrml.EAI.Field.EventInSFBool, IDisposable {
		private InternalNode node_ = null;
		private IntPtr field_ = IntPtr.Zero;

		#region internal

		internal EventInSFBool(
			InternalNode node, IntPtr field) {
			this.node_ = node;
			this.field_ = field;
		}

		/// <summary>
		/// No MarshalAs is given, so the bool uses default P/Invoke marshalling as a 4-byte
		/// integer.
		/// </summary>
		[DllImport("dotNET_link", EntryPoint = "dotNet_SFBool_SetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_SetValue(
			IntPtr field, bool value);
		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Zeroing the handle is what makes later calls fail. No native call is made.
		/// </summary>
		public void Dispose() {
			this.userData_ = null;
			this.node_ = null;
			this.field_ = IntPtr.Zero;
		}

		#endregion

		#region EventIn

		/// <summary>
		/// Never reaches native code. It is readable only while the handle is non-zero.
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

		#region EventIn SFBool

		/// <seealso cref="Vrml.EAI.Field.EventInSFBool.SetValue"/>
		public override void SetValue(
			System.Boolean value) {
			if (field_ == IntPtr.Zero) {
				throw new InvalidEventInException();
			}

			// Either boolean is accepted. The only precondition is a live handle.
			internal_SetValue(field_, value);
		}
		#endregion
	}
}
