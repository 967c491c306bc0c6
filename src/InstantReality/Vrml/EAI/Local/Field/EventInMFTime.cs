/*
 * Exposes a native multi-valued time field as a write-only event target and forwards writes to the
 * dotNET_link library through P/Invoke. The native handle in field_ guards every member: once
 * Dispose sets it to zero, UserData, SetValue and Set1Value all throw InvalidEventInException.
 * SetValue replaces the whole field. Set1Value first asks the native side for the current size, so
 * it can only overwrite an entry that already exists.
 */
using System;
using System.Runtime.InteropServices;
using Vrml;
using Vrml.EAI;
using Vrml.EAI.Field;

namespace InstantReality.Vrml.EAI.Local.Field {
	/// <summary>
	/// <see cref="Vrml.EAI.Field.EventInMFTime"/> implementation.
	/// </summary>
	internal sealed class EventInMFTime :
		global::Vrml.EAI.Field.EventInMFTime, IDisposable {
		private InternalNode node_ = null;
		/// <summary>
		/// Native field handle. IntPtr.Zero marks the event as invalid, either after Dispose or
		/// because the constructor was given zero.
		/// </summary>
		private IntPtr field_ = IntPtr.Zero;

		#region internal

		/// <summary>
		/// Stores both handles without checking them, so an object built with a zero field throws
		/// from every member right away.
		/// </summary>
		internal EventInMFTime(
			InternalNode node, IntPtr field) {
			this.node_ = node;
			this.field_ = field;
		}

		[DllImport("dotNET_link", EntryPoint = "dotNet_MFTime_SetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_SetValue(
			IntPtr field, int numValues, double[] value);
		[DllImport("dotNET_link", EntryPoint = "dotNet_MField_GetSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int internal_GetSize(
			IntPtr field);
		[DllImport("dotNET_link", EntryPoint = "dotNet_MFTime_Set1Value", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void internal_Set1Value(
			IntPtr field, int index, double value);
		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Only drops managed references and zeroes the handle. No native function is called here.
		/// </summary>
		public void Dispose() {
			this.userData_ = null;
			this.node_ = null;
			this.field_ = IntPtr.Zero;
		}

		#endregion

		#region EventIn

		/// <summary>
		/// Held only on the managed side and never passed to native code.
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

		#region EventIn MFTime

		/// <seealso cref="Vrml.EAI.Field.EventInMFTime.SetValue"/>
		public override void SetValue(
			System.Double[] value) {
			if (field_ == IntPtr.Zero) {
				throw new InvalidEventInException();
			}

			// The count is passed separately because the native side receives a raw double array.
			// An empty array sends a count of zero.
			internal_SetValue(field_, value.Length, value);
		}
		/// <seealso cref="Vrml.EAI.Field.EventInMFTime.Set1Value"/>
		public override void Set1Value(
			System.Int32 index, System.Double value) {
			if (field_ == IntPtr.Zero) {
				throw new InvalidEventInException();
			}
			// The bound is the live native size, fetched on every call: with three entries,
			// indices 0 to 2 pass and 3 throws.
			if (index < 0 ||
				index >= internal_GetSize(field_)) {
				throw new ArgumentOutOfRangeException("index");
			}

			internal_Set1Value(field_, index, value);
		}
		#endregion
	}
}
