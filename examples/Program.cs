/*
 * Runs the EAI Browser API twice against a player and prints what each call returns. The first
 * pass connects over TCP to the loopback port given as the first argument. The second pass loads a
 * Browser type by name and constructs it around a native browser pointer, the way a hosting player
 * would. Both passes call Run, which makes the same sequence of calls on the same scene file.
 * Pause sleeps after calls whose effects or events arrive asynchronously.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Vrml.EAI;
using Vrml.EAI.Event;
using Vrml.EAI.Field;

namespace Example
{
	/// <summary>
	/// Runs the library's calls against the player: networked through BrowserFactory, and
	/// in-process through a browser pointer of the native library, as a hosting player would.
	/// Usage: Example PORT [scene-file]
	/// </summary>
	public static class Program
	{
		// The native stand-in's own export for the host's part: a new browser pointer.
		[DllImport("dotNET_link")]
		static extern IntPtr stub_CreateBrowser();

		public static void Main(string[] args)
		{
			int port = int.Parse(args[0]);
			// When no scene argument is given, the scene is scene.wrl in the current directory.
			// GetFullPath resolves either form against the current directory, so both passes
			// receive the same absolute path.
			string scene = Path.GetFullPath(args.Length > 1 ? args[1] : "scene.wrl");

			Console.WriteLine("== networked: player on 127.0.0.1:" + port);
			Run(BrowserFactory.GetBrowser(IPAddress.Loopback, port), scene);

			Console.WriteLine();
			Console.WriteLine("== in-process: the host creates the browser");
			// Passing true to Type.GetType makes it throw when the type or its assembly cannot be
			// loaded, instead of returning null.
			Type local = Type.GetType("InstantReality.Vrml.EAI.Local.Browser, InstantReality.NET", true);
			// Activator picks the constructor that takes the IntPtr. The cast to Browser lets Run
			// treat both modes alike.
			Run((Browser)Activator.CreateInstance(local, stub_CreateBrowser()), scene);
		}

		/// <summary>
		/// The scene file must define BOX, ROOT, DIMMER and LIGHT, because they are looked up after
		/// LoadURL. The browser is disposed at the end, so one browser can go through this only
		/// once.
		/// </summary>
		static void Run(Browser browser, string scene)
		{
			// The handler stays attached for the whole run, so the INITIALIZED events from
			// ReplaceWorld and LoadURL also print here, possibly from another thread.
			browser.BrowserEvent += (sender, e) => Console.WriteLine("  browser event: " + Name(e.ID));

			// Browser information
			Console.WriteLine("name: " + browser.Name + ", version: " + browser.Version);
			Console.WriteLine("speed: " + browser.CurrentSpeed + ", frame rate: " + browser.CurrentFrameRate);
			browser.Description = "EAI example";

			// Create nodes, replace the world with them, then load the scene file
			Node[] created = browser.CreateVrmlFromString("DEF EXTRA Shape { exposedField SFString label }");
			// created[0] is read without a check, so the string must yield at least one node.
			Console.WriteLine("created " + created.Length + " node(s) of type " + created[0].Type);
			browser.ReplaceWorld(created);
			Pause();
			// GetNode finds EXTRA by its DEF name only after ReplaceWorld has made the created
			// nodes the world.
			Console.WriteLine("after ReplaceWorld, EXTRA is a " + browser.GetNode("EXTRA").Type);
			browser.LoadURL(new string[] { scene }, null);
			Pause();
			// WorldURL now reports the URL that LoadURL loaded.
			Console.WriteLine("world URL: " + browser.WorldURL);

			// Look up nodes and their fields
			Node box = browser.GetNode("BOX");
			// GetNode is called twice, giving two wrappers, and Equals is expected to report them
			// equal.
			Console.WriteLine("BOX is a " + box.Type + "; two look-ups are equal: " + box.Equals(browser.GetNode("BOX")));
			Node root = browser.GetNode("ROOT");
			browser.CreateVrmlFromURL(new string[] { scene }, root, "set_children");
			Pause();
			// The nodes read from the scene file went into ROOT's set_children, so
			// children_changed now reports their count.
			Console.WriteLine("ROOT got " + ((EventOutMFNode)root.GetEventOut("children_changed")).Size + " children from " + Path.GetFileName(scene));

			// Watch an eventOut
			EventOutSFVec3f translation = (EventOutSFVec3f)box.GetEventOut("translation_changed");
			// UserData comes back in each VrmlEventArgs as e.Data.
			translation.UserData = "box moved";
			// F3 prints the time with three decimals; for example, 12.5 prints as 12.500.
			VrmlEventHandler moved = (sender, e) => Console.WriteLine("  eventOut changed at " + e.Time.ToString("F3") + ": " + e.Data);
			translation.VrmlEvent += moved;

			// Send values and read them back
			((EventInSFVec3f)box.GetEventIn("set_translation")).SetValue(new float[] { 1f, 2f, 3f });
			((EventInSFRotation)box.GetEventIn("rotation")).SetValue(new float[] { 0f, 1f, 0f, 1.57f });
			((EventInSFColor)box.GetEventIn("color")).SetValue(new float[] { 1f, 0.5f, 0f });
			((EventInMFString)box.GetEventIn("info")).SetValue(new string[] { "a box", "in a world" });
			((EventInSFImage)box.GetEventIn("texture")).SetValue(2, 1, 3, new int[] { 0xff0000, 0x00ff00 });
			Pause();
			// The handler is removed only after the pause, so the set_translation change has time
			// to print first.
			translation.VrmlEvent -= moved;
			Console.WriteLine("translation: " + Join(translation.GetValue()));
			Console.WriteLine("rotation: " + Join(((EventOutSFRotation)box.GetEventOut("rotation")).GetValue()));
			Console.WriteLine("color: " + Join(((EventOutSFColor)box.GetEventOut("color_changed")).GetValue()));
			Console.WriteLine("info: " + string.Join(" | ", ((EventOutMFString)box.GetEventOut("info")).GetValue()));
			EventOutSFImage texture = (EventOutSFImage)box.GetEventOut("texture");
			// x6 prints each pixel as at least six lowercase hex digits, padded with zeros.
			Console.WriteLine("texture: " + texture.GetWidth() + "x" + texture.GetHeight() + "x" + texture.GetComponents()
				+ ", pixels " + string.Join(" ", Array.ConvertAll(texture.GetPixels(), p => p.ToString("x6"))));

			// Routes
			Node dimmer = browser.GetNode("DIMMER");
			Node light = browser.GetNode("LIGHT");
			// The route copies DIMMER's level_changed into LIGHT's set_intensity, so after the
			// pause LIGHT's intensity shows the 0.25 sent to set_level.
			browser.AddRoute(dimmer, "level_changed", light, "set_intensity");
			((EventInSFFloat)dimmer.GetEventIn("set_level")).SetValue(0.25f);
			Pause();
			Console.WriteLine("route carried the dimmer's level to the light: intensity " + ((EventOutSFFloat)light.GetEventOut("intensity")).GetValue());
			browser.DeleteRoute(dimmer, "level_changed", light, "set_intensity");

			// Batch updates
			browser.BeginUpdate();
			((EventInSFBool)light.GetEventIn("on")).SetValue(true);
			((EventInSFFloat)light.GetEventIn("intensity")).SetValue(0.75f);
			// Both values are set between BeginUpdate and EndUpdate and are read back only after
			// EndUpdate.
			browser.EndUpdate();
			Console.WriteLine("after the batch: on " + ((EventOutSFBool)light.GetEventOut("on")).GetValue()
				+ ", intensity " + ((EventOutSFFloat)light.GetEventOut("intensity")).GetValue());

			// Harmless mistakes
			Try("GetNode(\"NOPE\")", () => Console.WriteLine("GetNode(\"NOPE\") gave " + (browser.GetNode("NOPE") == null ? "null" : "a node")));
			// The NOPE look-up prints whether it returned null or a node, and Try catches it if it
			// throws instead. An unknown eventIn name is expected to throw, and Try prints the
			// exception type.
			Try("GetEventIn(\"nope\")", () => box.GetEventIn("nope"));

			// Dispose
			box.Dispose();
			// The node wrapper is disposed, so reading its Type is expected to throw.
			Try("a disposed node's Type", () => Console.WriteLine(box.Type));
			browser.Dispose();
			Pause();
			// The pause lets events from Dispose print before this last call on the disposed
			// browser.
			Try("a disposed browser's WorldURL", () => Console.WriteLine(browser.WorldURL));
		}

		/// <summary>
		/// Catches every exception, so each deliberate mistake prints one line and the run
		/// continues.
		/// </summary>
		static void Try(string what, Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Console.WriteLine(what + " threw " + e.GetType().Name);
			}
		}

		static string Name(int action)
		{
			string[] names = { "", "INITIALIZED", "SHUTDOWN", "URL_ERROR", "CONNECTION_ERROR" };
			// The id indexes the table directly: 1 is INITIALIZED, 2 is SHUTDOWN, 3 is URL_ERROR
			// and 4 is CONNECTION_ERROR. An id outside 0 to 4 throws IndexOutOfRangeException
			// inside the event handler.
			return names[action];
		}

		static string Join(float[] values)
		{
			// Each float is formatted with the current culture; for example, { 1, 2, 3 } prints as
			// 1 2 3.
			return string.Join(" ", values);
		}

		// Networked events come on the library's listener thread: give them a moment to print.
		static void Pause()
		{
			// This is a fixed 100 ms delay rather than a wait for a particular event, so event
			// output can still interleave with later lines.
			Thread.Sleep(100);
		}
	}
}
