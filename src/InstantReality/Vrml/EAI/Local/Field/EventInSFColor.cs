/*
 * Wraps a native single color field as a write-only event target. SetValue checks the handle, then
 * range-checks three float components before passing the whole array to native code. After Dispose
 * zeroes the handle, every member throws InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;
using Vrml;
using Vrml.EAI;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local.Field {
	/// <summary>
	/// <see cref="Vrml.EAI.Field.EventInSFColor"/> implementation.
	/// </summary>
	internal sealed class EventInSFColor :
		global::Vrml.EAI.Field.EventInSFColor, IDisposable {
		private InternalNode node_ = null;
		private IntPtr field_ = IntPtr.Zero;

		#region internal

		internal EventInSFColor(
			InternalNode node, IntPtr field) {
			this.node_ = node;
			this.field_ = field;
		}

		[DllImport("dotNET_link", EntryPoint = "dotNet_SFColor_SetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_SetValue(
			IntPtr field, float[] value);
		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Clears the handle so every later member throws. No native resource is touched.
		/// </summary>
		public void Dispose() {
			this.userData_ = null;
			this.node_ = null;
			this.field_ = IntPtr.Zero;
		}

		#endregion

		#region EventIn

		/// <summary>
		/// Stored only in managed memory for callers' own use.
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

		#region EventIn SFColor

		/// <seealso cref="Vrml.EAI.Field.EventInSFColor.SetValue"/>
		public override void SetValue(
			System.Single[] value) {
			if (field_ == IntPtr.Zero) {
				throw new InvalidEventInException();
			}
			// Each of the first three components must lie in 0 to 1 inclusive: {0.5f, 1.0f, 0.0f}
			// passes, while 1.2f or -0.1f in any slot throws. A null array fails here with
			// NullReferenceException, and one shorter than three fails with
			// IndexOutOfRangeException from the indexing.
			if (value[0] < 0.0f || value[0] > 1.0f) {
				throw new ArgumentOutOfRangeException("value");
			}
			if (value[1] < 0.0f || value[1] > 1.0f) {
				throw new ArgumentOutOfRangeException("value");
			}
			if (value[2] < 0.0f || value[2] > 1.0f) {
				throw new ArgumentOutOfRangeException("value");
			}

			// The whole array is passed, including any values beyond index 2, since only the first
			// three are checked.
			internal_SetValue(field_, value);
		}
		#endregion
	}
}
