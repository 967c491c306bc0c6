/*
 * Each test gets its own native browser with scene.wrl loaded, and xUnit disposes it after the
 * test, so no field values or handlers carry over. The tests check null for an unknown node name
 * and an empty MFNode slot, that one MFRotation set raises a single event, and that an unreadable
 * URL leaves the loaded world in place.
 */
using System;
using System.Collections.Generic;
using Vrml.EAI;
using Vrml.EAI.Event;
using Vrml.EAI.Field;
using Xunit;

namespace InstantReality.NET.Tests
{
	/// <summary>
	/// The rules and error paths of the in-process mode that differ from the networked one.
	/// Its events come on the calling thread, inside the call that caused them.
	/// </summary>
	public class InProcessTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so this initializer creates a fresh browser
		/// every time.
		/// </summary>
		readonly Browser browser_ = Host.NewBrowser();

		public InProcessTests()
		{
			browser_.LoadURL(new string[] { TestData.Path("scene.wrl") }, null);
		}

		public void Dispose()
		{
			browser_.Dispose();
		}

		[Fact]
		public void UnknownNodeNameGivesNull()
		{
			Assert.Null(browser_.GetNode("NOTHING"));
		}

		[Fact]
		public void NoNodeInAnMFNodeReadsBackNull()
		{
			Node all = browser_.GetNode("ALL");
			((EventInMFNode)all.GetEventIn("mfnode")).SetValue(new Node[] { null, all });
			EventOutMFNode mfnode = (EventOutMFNode)all.GetEventOut("mfnode");
			Assert.Null(mfnode.Get1Value(0));
			Assert.Equal(new Node[] { null, all }, mfnode.GetValue());
		}

		[Fact]
		public void MFRotationSetValueSendsOneEventWithAllRows()
		{
			Node all = browser_.GetNode("ALL");
			EventOutMFRotation output = (EventOutMFRotation)all.GetEventOut("mfrotation_changed");
			List<float[][]> seen = new List<float[][]>();
			// The handler reads the output's value when the event fires, so each entry is what the
			// field held at that moment.
			output.VrmlEvent += (sender, e) => seen.Add(output.GetValue());
			float[][] rows = new float[][] { new float[] { 0f, 0f, 1f, 0.5f }, new float[] { 1f, 0f, 0f, 1f } };
			((EventInMFRotation)all.GetEventIn("set_mfrotation")).SetValue(rows);
			// A single entry holding both rows; sending one event per row would leave two entries
			// here.
			Assert.Equal(new List<float[][]> { rows }, seen);
		}

		[Fact]
		public void LoadURLThatCannotBeReadSendsURLErrorAndChangesNothing()
		{
			List<int> actions = new List<int>();
			browser_.BrowserEvent += (sender, e) => actions.Add(e.ID);
			// Saved before the failed load, so the check below can compare against it.
			string url = browser_.WorldURL;
			browser_.LoadURL(new string[] { TestData.Path("missing.wrl") }, null);
			Assert.Equal(new List<int> { BrowserEventArgs.URL_ERROR }, actions);
			Assert.Equal(url, browser_.WorldURL);
			Assert.NotNull(browser_.GetNode("ALL"));
		}
	}
}
