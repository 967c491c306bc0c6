using System;
using System.Runtime.InteropServices;
using Vrml.EAI;

namespace InstantReality.NET.Tests
{
	/// <summary>
	/// The host's part of the in-process mode: a new native browser from the stand-in
	/// stubs/dotNET_link, wrapped in the library's internal Local.Browser by reflection.
	/// </summary>
	public static class Host
	{
		[DllImport("dotNET_link", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr stub_CreateBrowser();

		public static Browser NewBrowser()
		{
			Type type = Type.GetType("InstantReality.Vrml.EAI.Local.Browser, InstantReality.NET", true);
			return (Browser)Activator.CreateInstance(type, stub_CreateBrowser());
		}
	}
}
