/*
 * Exposes a native multi-valued 2D vector field as a write-only event target. A whole-array write
 * is a three-step native sequence: internal_SetValue sizes the field and returns a buffer pointer,
 * the loop packs two floats per entry into that buffer, and internal_Send commits the result.
 * These steps must stay in that order. A single-entry write checks the index against the live
 * native size and needs at least two floats. After Dispose zeroes the handle, every member throws
 * InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;
using Vrml;
using Vrml.EAI;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local.Field {
	/// <summary>
	/// <see cref="Vrml.EAI.Field.EventInMFVec2f"/> implementation.
	/// </summary>
	internal sealed class EventInMFVec2f :
		global::Vrml.EAI.Field.EventInMFVec2f, IDisposable {
		private InternalNode node_ = null;
		private IntPtr field_ = IntPtr.Zero;

		#region internal

		internal EventInMFVec2f(
			InternalNode node, IntPtr field) {
			this.node_ = node;
			this.field_ = field;
		}

		[DllImport("dotNET_link", EntryPoint = "dotNet_MFVec2f_SetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr internal_SetValue(
			IntPtr field, int numValues);
		[DllImport("dotNET_link", EntryPoint = "dotNet_Field_Send", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_Send(
			IntPtr field);
		[DllImport("dotNET_link", EntryPoint = "dotNet_MField_GetSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int internal_GetSize(
			IntPtr field);
		[DllImport("dotNET_link", EntryPoint = "dotNet_MFVec2f_Set1Value", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_Set1Value(
			IntPtr field, int index, float[] value);
		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Clears references and the handle only. The native field itself is left untouched.
		/// </summary>
		public void Dispose() {
			this.userData_ = null;
			this.node_ = null;
			this.field_ = IntPtr.Zero;
		}

		#endregion

		#region EventIn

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

		#region EventIn MFVec2f

		/// <seealso cref="Vrml.EAI.Field.EventInMFVec2f.SetValue"/>
		public override void SetValue(
			float[][] value) {
			if (field_ == IntPtr.Zero) {
				throw new InvalidEventInException();
			}

			// The loop below writes value.Length entries through this pointer, so the code relies
			// on it addressing that many packed float pairs.
			IntPtr arrayPtr = internal_SetValue(field_, value.Length);
			for (int i = 0; i < value.Length; ++i) {
				// Copies only the first two floats of each inner array. Any extra floats are
				// ignored.
				Marshal.Copy(value[i], 0, arrayPtr, 2);
				// Steps one entry forward: two 4-byte floats make 8 bytes, so entry 3 starts 24
				// bytes after the buffer start. The arithmetic goes through ToInt64 so it is done
				// in 64 bits.
				arrayPtr = new IntPtr(arrayPtr.ToInt64() + (2 * 4));
			}
			// Runs once, after every entry has been written, so the field is committed as a whole.
			internal_Send(field_);
		}
		/// <seealso cref="Vrml.EAI.Field.EventInMFVec2f.Set1Value"/>
		public override void Set1Value(
			System.Int32 index, System.Single[] value) {
			if (field_ == IntPtr.Zero) {
				throw new InvalidEventInException();
			}
			// The index must name an existing entry. With size 5, indices 0 to 4 are valid, so
			// this call never grows the field.
			if (index < 0 ||
				index >= internal_GetSize(field_)) {
				throw new ArgumentOutOfRangeException("index");
			}
			// Arrays longer than two pass, and the whole array is handed to native code.
			if (value.Length < 2) {
				throw new ArgumentOutOfRangeException("value");
			}

			internal_Set1Value(field_, index, value);
		}
		#endregion
	}
}
