/*
 * Defines xUnit facts that run the EAI Browser API unchanged against either browser mode. A
 * derived class passes its browser to the constructor, which loads scene.wrl and keeps the node
 * ALL. xUnit makes a new instance for each fact, so every fact starts from a fresh load and
 * Dispose closes that browser afterwards. Networked events arrive on another thread, so facts that
 * expect them poll with WaitFor and lock the lists the handlers fill. Values are written through
 * an EventIn cast and read back through the EventOut of the same field to check the round trip for
 * every type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Vrml.EAI;
using Vrml.EAI.Event;
using Vrml.EAI.Field;
using Xunit;

namespace InstantReality.NET.Tests
{
	/// <summary>
	/// The library's public API, run on a browser of either mode. Each mode
	/// derives a class that hands in its own browser; the scene is tests/data/scene.wrl.
	/// </summary>
	public abstract class ApiTests : IDisposable
	{
		protected readonly Browser browser_;
		// Held for the whole test: the in-process mode disposes a node's fields with its last wrapper.
		protected readonly Node all_;

		protected ApiTests(Browser browser)
		{
			browser_ = browser;
			// Loading comes before GetNode so that ALL is looked up in this scene. The scene must
			// also define GROUP and TARGET.
			browser_.LoadURL(new string[] { TestData.Path("scene.wrl") }, null);
			all_ = browser_.GetNode("ALL");
		}

		public void Dispose()
		{
			browser_.Dispose();
		}

		/// <summary>
		/// Waits until the condition holds; events of the networked mode come on another thread.
		/// </summary>
		protected static void WaitFor(Func<bool> condition)
		{
			// The deadline is ten seconds from the call. A condition that already holds returns at
			// once without sleeping.
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (!condition())
			{
				// Once the deadline passes, the fact fails with "timed out". The 10 ms sleep
				// between checks keeps the loop from spinning.
				Assert.True(DateTime.UtcNow < end, "timed out");
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Collects the browser events' ids.
		/// </summary>
		protected List<int> WatchBrowser()
		{
			List<int> actions = new List<int>();
			// The handler may run on the event thread, so it adds under the list's lock, and Has
			// reads under the same lock. The handler is never removed.
			browser_.BrowserEvent += (sender, e) => { lock (actions) actions.Add(e.ID); };
			return actions;
		}

		protected static bool Has(List<int> actions, int action)
		{
			lock (actions) return actions.Contains(action);
		}

		/// <summary>
		/// The fields of the node ALL, which has one of every type.
		/// </summary>
		protected EventIn In(string name)
		{
			// ALL has one field of every type, so these helpers reach any type by its field name.
			return all_.GetEventIn(name);
		}

		protected EventOut Out(string name)
		{
			return all_.GetEventOut(name);
		}

		[Fact]
		public void BrowserInformation()
		{
			Assert.False(string.IsNullOrEmpty(browser_.Name));
			Assert.False(string.IsNullOrEmpty(browser_.Version));
			// The facts expect a speed and a frame rate of 0 from both modes.
			Assert.Equal(0f, browser_.CurrentSpeed);
			Assert.Equal(0f, browser_.CurrentFrameRate);
			Assert.EndsWith("scene.wrl", browser_.WorldURL);
			// Description cannot be read back, so this only checks that setting it does not throw.
			browser_.Description = "a test";
		}

		[Fact]
		public void LoadAWorld()
		{
			List<int> actions = WatchBrowser();
			browser_.LoadURL(new string[] { TestData.Path("child.wrl") }, null);
			Assert.EndsWith("child.wrl", browser_.WorldURL);
			Assert.Equal("Shape", browser_.GetNode("CHILD").Type);
			// WorldURL and CHILD are checked as soon as LoadURL returns, while INITIALIZED may
			// arrive later and is waited for.
			WaitFor(() => Has(actions, BrowserEventArgs.INITIALIZED));

			// Clearing the list makes the next wait need a new INITIALIZED from ReplaceWorld
			// rather than the one from LoadURL.
			lock (actions) actions.Clear();
			Node[] nodes = browser_.CreateVrmlFromString("DEF NEW Fields { exposedField SFInt32 sfint32 }");
			browser_.ReplaceWorld(nodes);
			WaitFor(() => Has(actions, BrowserEventArgs.INITIALIZED));
			// The node returned by CreateVrmlFromString must equal the one GetNode finds by its
			// DEF name in the replaced world.
			Assert.Equal(nodes[0], browser_.GetNode("NEW"));
		}

		[Fact]
		public void CreateNodes()
		{
			Node[] nodes = browser_.CreateVrmlFromString("DEF A Shape { exposedField SFInt32 count } Box { }");
			// One string can hold several top-level nodes, with or without DEF, and they are
			// returned in text order.
			Assert.Equal(2, nodes.Length);
			Assert.Equal("Shape", nodes[0].Type);
			Assert.Equal("Box", nodes[1].Type);

			Node group = browser_.GetNode("GROUP");
			browser_.CreateVrmlFromURL(new string[] { TestData.Path("child.wrl") }, group, "set_children");
			EventOutMFNode children = (EventOutMFNode)group.GetEventOut("children_changed");
			// Children arrive through set_children and may land after the call returns, so the
			// size is polled. child.wrl holds two nodes.
			WaitFor(() => children.Size == 2);
			Assert.Equal("Shape", children.Get1Value(0).Type);

			// An unterminated field declaration and an unknown field type both count as invalid
			// text.
			Assert.Throws<InvalidVrmlException>(() => browser_.CreateVrmlFromString("Shape { exposedField SFInt32"));
			Assert.Throws<InvalidVrmlException>(() => browser_.CreateVrmlFromString("Shape { exposedField SFWhat x }"));
			// An unknown eventIn name on the target node is reported as InvalidEventInException.
			Assert.Throws<InvalidEventInException>(() =>
				browser_.CreateVrmlFromURL(new string[] { TestData.Path("child.wrl") }, group, "set_nothing"));
		}

		[Fact]
		public void LookUpANode()
		{
			Node one = browser_.GetNode("ALL");
			Node two = browser_.GetNode("ALL");
			Node other = browser_.GetNode("TARGET");
			Assert.Equal("Fields", one.Type);
			Assert.Equal("Target", other.Type);
			// Separate GetNode calls must give wrappers that are equal and hash alike.
			Assert.True(one.Equals(two));
			Assert.Equal(one.GetHashCode(), two.GetHashCode());
			Assert.False(one.Equals(other));
		}

		[Fact]
		public void GetANodesFields()
		{
			Node all = browser_.GetNode("ALL");
			((EventInSFFloat)all.GetEventIn("set_sffloat")).SetValue(2.5f);
			// The exposedField sffloat answers as set_sffloat on the input side and
			// sffloat_changed on the output side, and both reach the same value.
			Assert.Equal(2.5f, ((EventOutSFFloat)all.GetEventOut("sffloat_changed")).GetValue());
			((EventInSFFloat)all.GetEventIn("sffloat")).SetValue(3.5f);
			// The bare name of an exposedField works in both directions.
			Assert.Equal(3.5f, ((EventOutSFFloat)all.GetEventOut("sffloat")).GetValue());

			Assert.Throws<InvalidEventInException>(() => all.GetEventIn("nothing"));
			Assert.Throws<InvalidEventOutException>(() => all.GetEventOut("nothing"));

			// Each access answers only in its own direction.
			Node target = browser_.GetNode("TARGET");
			// set_only and out_only each work in one direction only, and asking for the other
			// direction throws.
			Assert.IsAssignableFrom<EventInSFFloat>(target.GetEventIn("set_only"));
			Assert.Throws<InvalidEventOutException>(() => target.GetEventOut("set_only"));
			Assert.IsAssignableFrom<EventOutSFFloat>(target.GetEventOut("out_only"));
			Assert.Throws<InvalidEventInException>(() => target.GetEventIn("out_only"));
		}

		[Fact]
		public void SendValues_EveryTypeRoundTrips()
		{
			Node target = browser_.GetNode("TARGET");
			Node group = browser_.GetNode("GROUP");

			((EventInSFBool)In("sfbool")).SetValue(true);
			((EventInSFColor)In("sfcolor")).SetValue(new float[] { 0.25f, 0.5f, 0.75f });
			((EventInSFFloat)In("sffloat")).SetValue(1.5f);
			((EventInSFImage)In("sfimage")).SetValue(2, 1, 3, new int[] { 0x102030, 0x405060 });
			((EventInSFInt32)In("sfint32")).SetValue(-42);
			((EventInSFNode)In("sfnode")).SetValue(target);
			((EventInSFRotation)In("sfrotation")).SetValue(new float[] { 0f, 1f, 0f, 1.5f });
			((EventInSFString)In("sfstring")).SetValue("h\u00e9llo");
			((EventInSFTime)In("sftime")).SetValue(12.25);
			((EventInSFVec2f)In("sfvec2f")).SetValue(new float[] { 1f, 2f });
			((EventInSFVec3f)In("sfvec3f")).SetValue(new float[] { 1f, 2f, 3f });
			((EventInMFColor)In("mfcolor")).SetValue(new float[][] { new float[] { 0.25f, 0.5f, 0.75f }, new float[] { 1f, 0f, 0.5f } });
			((EventInMFFloat)In("mffloat")).SetValue(new float[] { 1f, 2f, 3f });
			((EventInMFInt32)In("mfint32")).SetValue(new int[] { 1, -2, 3 });
			((EventInMFNode)In("mfnode")).SetValue(new Node[] { target, group });
			((EventInMFRotation)In("mfrotation")).SetValue(new float[][] { new float[] { 0f, 0f, 1f, 0.5f }, new float[] { 1f, 0f, 0f, 1f } });
			((EventInMFString)In("mfstring")).SetValue(new string[] { "a", "bc" });
			((EventInMFTime)In("mftime")).SetValue(new double[] { 1.5, 2.5 });
			((EventInMFVec2f)In("mfvec2f")).SetValue(new float[][] { new float[] { 1f, 2f }, new float[] { 3f, 4f } });
			((EventInMFVec3f)In("mfvec3f")).SetValue(new float[][] { new float[] { 1f, 2f, 3f }, new float[] { 4f, 5f, 6f } });

			Assert.True(((EventOutSFBool)Out("sfbool")).GetValue());
			Assert.Equal(new float[] { 0.25f, 0.5f, 0.75f }, ((EventOutSFColor)Out("sfcolor")).GetValue());
			Assert.Equal(1.5f, ((EventOutSFFloat)Out("sffloat")).GetValue());
			EventOutSFImage image = (EventOutSFImage)Out("sfimage");
			// The image reads back width 2, height 1 and 3 components, exactly as given to
			// SetValue.
			Assert.Equal(new int[] { 2, 1, 3 }, new int[] { image.GetWidth(), image.GetHeight(), image.GetComponents() });
			Assert.Equal(new int[] { 0x102030, 0x405060 }, image.GetPixels());
			Assert.Equal(-42, ((EventOutSFInt32)Out("sfint32")).GetValue());
			// Node fields compare through Node equality, so the wrappers read back must equal the
			// ones sent.
			Assert.Equal(target, ((EventOutSFNode)Out("sfnode")).GetValue());
			Assert.Equal(new float[] { 0f, 1f, 0f, 1.5f }, ((EventOutSFRotation)Out("sfrotation")).GetValue());
			Assert.Equal("h\u00e9llo", ((EventOutSFString)Out("sfstring")).GetValue());
			Assert.Equal(12.25, ((EventOutSFTime)Out("sftime")).GetValue());
			Assert.Equal(new float[] { 1f, 2f }, ((EventOutSFVec2f)Out("sfvec2f")).GetValue());
			Assert.Equal(new float[] { 1f, 2f, 3f }, ((EventOutSFVec3f)Out("sfvec3f")).GetValue());
			Assert.Equal(new float[][] { new float[] { 0.25f, 0.5f, 0.75f }, new float[] { 1f, 0f, 0.5f } }, ((EventOutMFColor)Out("mfcolor")).GetValue());
			Assert.Equal(new float[] { 1f, 2f, 3f }, ((EventOutMFFloat)Out("mffloat")).GetValue());
			Assert.Equal(new int[] { 1, -2, 3 }, ((EventOutMFInt32)Out("mfint32")).GetValue());
			Assert.Equal(new Node[] { target, group }, ((EventOutMFNode)Out("mfnode")).GetValue());
			Assert.Equal(new float[][] { new float[] { 0f, 0f, 1f, 0.5f }, new float[] { 1f, 0f, 0f, 1f } }, ((EventOutMFRotation)Out("mfrotation")).GetValue());
			Assert.Equal(new string[] { "a", "bc" }, ((EventOutMFString)Out("mfstring")).GetValue());
			Assert.Equal(new double[] { 1.5, 2.5 }, ((EventOutMFTime)Out("mftime")).GetValue());
			Assert.Equal(new float[][] { new float[] { 1f, 2f }, new float[] { 3f, 4f } }, ((EventOutMFVec2f)Out("mfvec2f")).GetValue());
			Assert.Equal(new float[][] { new float[] { 1f, 2f, 3f }, new float[] { 4f, 5f, 6f } }, ((EventOutMFVec3f)Out("mfvec3f")).GetValue());

			EventInSFImage sfimage = (EventInSFImage)In("sfimage");
			// Component counts of 0 and 5 are rejected with ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => sfimage.SetValue(1, 1, 0, new int[] { 0 }));
			Assert.Throws<ArgumentOutOfRangeException>(() => sfimage.SetValue(1, 1, 5, new int[] { 0 }));

			// A disposed node after a good one is refused, and leaves nothing behind to spoil the next send.
			Node gone = browser_.GetNode("GROUP");
			gone.Dispose();
			Assert.Throws<InvalidNodeException>(() => ((EventInMFNode)In("mfnode")).SetValue(new Node[] { target, gone }));
			((EventInSFFloat)In("sffloat")).SetValue(2.5f);
			Assert.Equal(2.5f, ((EventOutSFFloat)Out("sffloat")).GetValue());
		}

		[Fact]
		public void SendValues_Set1ValueWritesOneElement()
		{
			Node target = browser_.GetNode("TARGET");
			Node group = browser_.GetNode("GROUP");

			((EventInMFColor)In("mfcolor")).SetValue(new float[][] { new float[3], new float[3] });
			((EventInMFColor)In("mfcolor")).Set1Value(1, new float[] { 0.25f, 0.5f, 0.75f });
			((EventInMFFloat)In("mffloat")).SetValue(new float[2]);
			((EventInMFFloat)In("mffloat")).Set1Value(1, 7f);
			((EventInMFInt32)In("mfint32")).SetValue(new int[2]);
			((EventInMFInt32)In("mfint32")).Set1Value(1, 7);
			((EventInMFNode)In("mfnode")).SetValue(new Node[] { target, target });
			((EventInMFNode)In("mfnode")).Set1Value(1, group);
			((EventInMFRotation)In("mfrotation")).SetValue(new float[][] { new float[4], new float[4] });
			((EventInMFRotation)In("mfrotation")).Set1Value(1, new float[] { 0f, 1f, 0f, 2f });
			((EventInMFString)In("mfstring")).SetValue(new string[] { "a", "b" });
			((EventInMFString)In("mfstring")).Set1Value(1, "z");
			((EventInMFTime)In("mftime")).SetValue(new double[2]);
			((EventInMFTime)In("mftime")).Set1Value(1, 7.5);
			((EventInMFVec2f)In("mfvec2f")).SetValue(new float[][] { new float[2], new float[2] });
			((EventInMFVec2f)In("mfvec2f")).Set1Value(1, new float[] { 5f, 6f });
			((EventInMFVec3f)In("mfvec3f")).SetValue(new float[][] { new float[3], new float[3] });
			((EventInMFVec3f)In("mfvec3f")).Set1Value(1, new float[] { 5f, 6f, 7f });

			// SetValue first gave each field two elements, so index 1 exists. Only element 1 is
			// checked, after Set1Value has overwritten it.
			Assert.Equal(new float[] { 0.25f, 0.5f, 0.75f }, ((EventOutMFColor)Out("mfcolor")).Get1Value(1));
			Assert.Equal(7f, ((EventOutMFFloat)Out("mffloat")).Get1Value(1));
			Assert.Equal(7, ((EventOutMFInt32)Out("mfint32")).Get1Value(1));
			Assert.Equal(group, ((EventOutMFNode)Out("mfnode")).Get1Value(1));
			Assert.Equal(new float[] { 0f, 1f, 0f, 2f }, ((EventOutMFRotation)Out("mfrotation")).Get1Value(1));
			Assert.Equal("z", ((EventOutMFString)Out("mfstring")).Get1Value(1));
			Assert.Equal(7.5, ((EventOutMFTime)Out("mftime")).Get1Value(1));
			Assert.Equal(new float[] { 5f, 6f }, ((EventOutMFVec2f)Out("mfvec2f")).Get1Value(1));
			Assert.Equal(new float[] { 5f, 6f, 7f }, ((EventOutMFVec3f)Out("mfvec3f")).Get1Value(1));
		}

		[Fact]
		public void ReadValues()
		{
			((EventInMFVec3f)In("mfvec3f")).SetValue(new float[][] { new float[] { 1f, 2f, 3f }, new float[] { 4f, 5f, 6f } });
			((EventInMFInt32)In("mfint32")).SetValue(new int[] { 4, 5, 6 });
			((EventInSFImage)In("sfimage")).SetValue(1, 2, 4, new int[] { 0x01020304, 0x05060708 });

			EventOutMFVec3f vec3f = (EventOutMFVec3f)Out("mfvec3f");
			// Size counts elements, which here is 2 vectors, not 6 floats.
			Assert.Equal(2, vec3f.Size);
			float[][] rows = new float[][] { new float[3], new float[3] };
			// GetValue fills either a jagged array with one row per vector or a flat array of
			// count times 3 floats. For example, two vectors give { 1, 2, 3, 4, 5, 6 }.
			vec3f.GetValue(rows);
			Assert.Equal(new float[] { 4f, 5f, 6f }, rows[1]);
			float[] flat = new float[6];
			vec3f.GetValue(flat);
			Assert.Equal(new float[] { 1f, 2f, 3f, 4f, 5f, 6f }, flat);
			float[] row = new float[3];
			vec3f.Get1Value(0, row);
			Assert.Equal(new float[] { 1f, 2f, 3f }, row);

			EventOutMFInt32 int32 = (EventOutMFInt32)Out("mfint32");
			int[] ints = new int[3];
			int32.GetValue(ints);
			Assert.Equal(new int[] { 4, 5, 6 }, ints);
			// Index 3 is one past the three ints and index 2 is one past the two vectors. The
			// facts check only that some exception is thrown.
			Assert.ThrowsAny<Exception>(() => int32.Get1Value(3));
			Assert.ThrowsAny<Exception>(() => vec3f.Get1Value(2));
			// A value of more than 32767 bytes.
			int[] many = new int[10000];
			// 10000 ints take 40000 bytes. Only the last element is non-zero, so a read that stops
			// early does not match.
			many[9999] = 7;
			((EventInMFInt32)In("mfint32")).SetValue(many);
			Assert.Equal(many, int32.GetValue());

			EventOutSFImage image = (EventOutSFImage)Out("sfimage");
			int[] pixels = new int[2];
			image.GetPixels(pixels);
			Assert.Equal(new int[] { 0x01020304, 0x05060708 }, pixels);

			// Fields that hold no node give null.
			Assert.Null(((EventOutSFNode)Out("sfnode")).GetValue());
		}

		[Fact]
		public void WatchAnEventOut()
		{
			EventInSFInt32 input = (EventInSFInt32)In("sfint32");
			// sfint32_changed is the output side of the exposedField that set_sfint32 writes, so
			// setting the input raises an event here.
			EventOut output = Out("sfint32_changed");
			output.UserData = "mine";
			List<VrmlEventArgs> seen = new List<VrmlEventArgs>();
			VrmlEventHandler handler = (sender, e) => { lock (seen) seen.Add(e); };
			List<VrmlEvent> old = new List<VrmlEvent>();
			VrmlEventDelegate oldHandler = e => { lock (old) old.Add(e); };

			output.VrmlEvent += handler;
			output.AddVrmlEventDelegate(oldHandler);
			input.SetValue(1);
			// Both the VrmlEventHandler and the obsolete delegate must each see exactly one event
			// before index 0 is read.
			WaitFor(() => { lock (seen) lock (old) return seen.Count == 1 && old.Count == 1; });
			Assert.Equal("mine", seen[0].Data);
			// Time is the event's timestamp and must be greater than zero.
			Assert.True(seen[0].Time > 0);
			Assert.Equal("mine", old[0].Data);

			output.VrmlEvent -= handler;
			output.RemoveVrmlEventDelegate(oldHandler);
			input.SetValue(2);
			// Reading the value back confirms the second set took place. The 200 ms sleep then
			// gives any late event time to arrive before the facts check that none did.
			Assert.Equal(2, ((EventOutSFInt32)output).GetValue());
			Thread.Sleep(200);
			Assert.Single(seen);
			Assert.Single(old);
		}

		[Fact]
		public void Routes()
		{
			Node target = browser_.GetNode("TARGET");
			EventInSFFloat source = (EventInSFFloat)In("set_sffloat");
			EventOutSFFloat reached = (EventOutSFFloat)target.GetEventOut("value_changed");

			browser_.AddRoute(all_, "sffloat_changed", target, "set_value");
			source.SetValue(4.5f);
			// In the networked mode the route carries the value asynchronously, so the target's
			// value is polled.
			WaitFor(() => reached.GetValue() == 4.5f);

			browser_.DeleteRoute(all_, "sffloat_changed", target, "set_value");
			source.SetValue(5.5f);
			Assert.Equal(5.5f, ((EventOutSFFloat)Out("sffloat")).GetValue());
			// After DeleteRoute the source holds 5.5, but the target keeps the 4.5 it received
			// through the route.
			Assert.Equal(4.5f, reached.GetValue());

			// An unknown name on either side throws the exception for that side: the eventOut for
			// the source and the eventIn for the target.
			Assert.Throws<InvalidEventOutException>(() => browser_.AddRoute(all_, "nothing", target, "set_value"));
			Assert.Throws<InvalidEventInException>(() => browser_.AddRoute(all_, "sffloat_changed", target, "nothing"));
		}

		[Fact]
		public void BatchUpdates()
		{
			browser_.BeginUpdate();
			((EventInSFInt32)In("sfint32")).SetValue(11);
			((EventInSFString)In("sfstring")).SetValue("batched");
			browser_.EndUpdate();
			// The values are read back only after EndUpdate closes the batch.
			Assert.Equal(11, ((EventOutSFInt32)Out("sfint32")).GetValue());
			Assert.Equal("batched", ((EventOutSFString)Out("sfstring")).GetValue());
		}

		[Fact]
		public void BrowserEvents()
		{
			List<int> actions = WatchBrowser();
			List<int> old = new List<int>();
			BrowserDelegate oldHandler = e => { lock (old) old.Add(e.ID); };
			browser_.AddBrowserDelegate(oldHandler);
			browser_.LoadURL(new string[] { TestData.Path("scene.wrl") }, null);
			WaitFor(() => Has(actions, BrowserEventArgs.INITIALIZED) && Has(old, BrowserEventArgs.INITIALIZED));

			// Only the VrmlEventHandler-style handler stays attached, so SHUTDOWN from Dispose
			// must reach it and not the removed delegate.
			browser_.RemoveBrowserDelegate(oldHandler);
			browser_.Dispose();
			WaitFor(() => Has(actions, BrowserEventArgs.SHUTDOWN));
			Assert.False(Has(old, BrowserEventArgs.SHUTDOWN));
		}

		[Fact]
		public void DisposeNodeAndBrowser()
		{
			Node node = browser_.GetNode("ALL");
			node.Dispose();
			// After a node's Dispose, both field look-up and Type throw InvalidNodeException,
			// while the browser stays usable until its own Dispose.
			Assert.Throws<InvalidNodeException>(() => node.GetEventIn("sfint32"));
			Assert.Throws<InvalidNodeException>(() => node.Type);

			browser_.Dispose();
			Assert.Throws<InvalidBrowserException>(() => browser_.WorldURL);
		}
	}
}
