/*
 * Wraps a native single 3D vector field as a write-only event target. SetValue checks the handle
 * and requires at least three floats, then forwards the whole array to native code. After Dispose
 * zeroes the handle, every member throws InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;
using Vrml;
using Vrml.EAI;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local.Field {
	/// <summary>
	/// <see cref="Vrml.EAI.Field.EventInSFVec3f"/> implementation.
	/// </summary>
	internal sealed class EventInSFVec3f :
		global::Vrml.EAI.Field.EventInSFVec3f, IDisposable {
		private InternalNode node_ = null;
		private IntPtr field_ = IntPtr.Zero;

		#region internal

		internal EventInSFVec3f(
			InternalNode node, IntPtr field) {
			this.node_ = node;
			this.field_ = field;
		}

		[DllImport("dotNET_link", EntryPoint = "dotNet_SFVec3f_SetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_SetValue(
			IntPtr field, float[] value);
		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Zeroes the handle so every later call throws. No native release is done.
		/// </summary>
		public void Dispose() {
			this.userData_ = null;
			this.node_ = null;
			this.field_ = IntPtr.Zero;
		}

		#endregion

		#region EventIn

		/// <summary>
		/// Managed-only storage, never sent to native code.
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

		#region EventIn SFVec3f

		/// <seealso cref="Vrml.EAI.Field.EventInSFVec3f.SetValue"/>
		public override void SetValue(
			System.Single[] value) {
			if (field_ == IntPtr.Zero) {
				throw new InvalidEventInException();
			}
			// A null array fails here with NullReferenceException, and fewer than three floats
			// throws ArgumentOutOfRangeException. No component range is checked.
			if (value.Length < 3) {
				throw new ArgumentOutOfRangeException("value");
			}

			// The whole array is passed, so any floats past the third reach native code too.
			internal_SetValue(field_, value);
		}
		#endregion
	}
}
