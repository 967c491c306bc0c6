/*
 * Wraps a native single rotation field as a write-only event target. SetValue checks the handle
 * and requires at least four floats before forwarding the array. After Dispose zeroes the handle,
 * every member throws InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;
using Vrml;
using Vrml.EAI;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local.Field {
	/// <summary>
	/// <see cref="Vrml.EAI.Field.EventInSFRotation"/> implementation.
	/// </summary>
	internal sealed class EventInSFRotation :
		global::Vrml.EAI.Field.EventInSFRotation, IDisposable {
		private InternalNode node_ = null;
		private IntPtr field_ = IntPtr.Zero;

		#region internal

		internal EventInSFRotation(
			InternalNode node, IntPtr field) {
			this.node_ = node;
			this.field_ = field;
		}

		[DllImport("dotNET_link", EntryPoint = "dotNet_SFRotation_SetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_SetValue(
			IntPtr field, float[] value);
		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Clears references and the handle so all later members throw. No native call occurs.
		/// </summary>
		public void Dispose() {
			this.userData_ = null;
			this.node_ = null;
			this.field_ = IntPtr.Zero;
		}

		#endregion

		#region EventIn

		/// <summary>
		/// Stored only in managed memory for the caller.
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

		#region EventIn SFRotation

		/// <seealso cref="Vrml.EAI.Field.EventInSFRotation.SetValue"/>
		public override void SetValue(
			System.Single[] value) {
			if (field_ == IntPtr.Zero) {
				throw new InvalidEventInException();
			}
			// Fewer than four floats throws. A null array instead fails here with
			// NullReferenceException. No value range is checked.
			if (value.Length < 4) {
				throw new ArgumentOutOfRangeException("value");
			}

			// The whole array goes to native code, including any floats past the fourth.
			internal_SetValue(field_, value);
		}
		#endregion
	}
}
