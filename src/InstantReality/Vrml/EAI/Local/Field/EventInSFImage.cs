/*
 * Wraps a native single image field. SetValue checks the handle, validates the dimensions, channel
 * count and pixel array length, and then hands everything to native code in one call. After
 * Dispose zeroes the handle, every member throws InvalidEventInException.
 */
using System;
using System.Runtime.InteropServices;
using Vrml;
using Vrml.EAI;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local.Field {
	/// <summary>
	/// <see cref="Vrml.EAI.Field.EventInSFImage"/> implementation.
	/// </summary>
	internal sealed class EventInSFImage :
		global::Vrml.EAI.Field.EventInSFImage, IDisposable {
		private InternalNode node_ = null;
		private IntPtr field_ = IntPtr.Zero;

		#region internal

		internal EventInSFImage(
			InternalNode node, IntPtr field) {
			this.node_ = node;
			this.field_ = field;
		}

		[DllImport("dotNET_link", EntryPoint = "dotNet_SFImage_SetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_SetValue(
			IntPtr field, int width, int height, int components,
			int[] pixels);
		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Zeroes the handle so later calls throw. No native call is made.
		/// </summary>
		public void Dispose() {
			this.userData_ = null;
			this.node_ = null;
			this.field_ = IntPtr.Zero;
		}

		#endregion

		#region EventIn

		/// <summary>
		/// Held only in managed memory.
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

		#region EventIn SFImage

		/// <seealso cref="Vrml.EAI.Field.EventInSFImage.SetValue"/>
		public override void SetValue(
			System.Int32 width, System.Int32 height,
			System.Int32 components, System.Int32[] pixels) {
			if (field_ == IntPtr.Zero) {
				throw new InvalidEventInException();
			}

			// Computed before the sign checks, as width times height. For width 4 and height 3 it
			// is 12, so pixels must hold at least 12 ints. A zero dimension gives 0, which lets
			// any array through, including an empty one.
			int numPixels = width * height;
			if (width < 0) {
				throw new ArgumentOutOfRangeException("width");
			}
			if (height < 0) {
				throw new ArgumentOutOfRangeException("height");
			}
			// Only 1 to 4 components per pixel are accepted.
			if (components < 1 || components > 4) {
				throw new ArgumentOutOfRangeException("components");
			}
			// The required length is one int per pixel. components does not scale it, so 4 by 3
			// with 3 components still needs only 12 ints.
			if (pixels.Length < numPixels) {
				throw new ArgumentOutOfRangeException("pixels");
			}

			internal_SetValue(
				field_, width, height, components, pixels);
		}
		#endregion
	}
}
