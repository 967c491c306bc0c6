/*
 * Each test opens its own browsers to the player that the class fixture started, so the browsers
 * of one test share that player's scene. The tests cover several networked behaviours. Error
 * replies become exceptions. Sets held between BeginUpdate and EndUpdate only show up to a second
 * client after EndUpdate. INITIALIZED reaches a client that has never sent anything. A vanished
 * player gives CONNECTION_ERROR. The factory cannot be replaced once GetBrowser has run. Event
 * tests gather ids in a BlockingCollection and wait a bounded time for each.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Runtime.Loader;
using Vrml.EAI;
using Vrml.EAI.Event;
using Vrml.EAI.Field;
using Xunit;

namespace InstantReality.NET.Tests
{
	/// <summary>
	/// The rules and error paths the networked mode rests on, against the stand-in player.
	/// </summary>
	public class NetworkedTests : IClassFixture<PlayerFixture>
	{
		private readonly PlayerFixture player_;

		public NetworkedTests(PlayerFixture player)
		{
			player_ = player;
		}

		private Browser Connect()
		{
			return BrowserFactory.GetBrowser(IPAddress.Loopback, player_.Port);
		}

		private static string[] Scene()
		{
			return new string[] { TestData.Path("scene.wrl") };
		}

		/// <summary>
		/// Collects the ids of the browser events the handler is given.
		/// </summary>
		private static Action<object, EventArgs> Collect(BlockingCollection<int> actions)
		{
			// ID is read by reflection so the same handler also works for event args from the
			// freshly loaded library copy, whose types are not the test's own.
			return (sender, e) => actions.Add((int)e.GetType().GetProperty("ID").GetValue(e));
		}

		private static int Next(BlockingCollection<int> actions)
		{
			int action;
			// TryTake returns false after ten seconds without an item, so a missing event fails
			// the test instead of hanging it.
			Assert.True(actions.TryTake(out action, TimeSpan.FromSeconds(10)), "timed out");
			return action;
		}

		[Fact]
		public void StatusRepliesBecomeExceptions()
		{
			using (Browser browser = Connect())
			{
				browser.LoadURL(Scene(), null);
				Assert.Throws<InvalidURLException>(() => browser.LoadURL(new string[] { TestData.Path("none.wrl") }, null));
				// The failed load left the world URL on the scene loaded before.
				Assert.EndsWith("scene.wrl", browser.WorldURL);
				Assert.Throws<InvalidNodeException>(() => browser.GetNode("NOTHING"));
			}
		}

		[Fact]
		public void BatchedSetsReachThePlayerAtEndUpdate()
		{
			using (Browser one = Connect())
			using (Browser two = Connect())
			{
				one.LoadURL(Scene(), null);
				EventInSFInt32 input = (EventInSFInt32)one.GetNode("ALL").GetEventIn("sfint32");
				// The input comes from one client and the output from the other, so the value can
				// only get across through the player.
				EventOutSFInt32 output = (EventOutSFInt32)two.GetNode("ALL").GetEventOut("sfint32");

				one.BeginUpdate();
				input.SetValue(7);
				// A round trip of the first client: whatever it sent before has been applied.
				Assert.EndsWith("scene.wrl", one.WorldURL);
				// The batch is still open, so the set has not been applied and the second client
				// reads 0.
				Assert.Equal(0, output.GetValue());
				one.EndUpdate();
				// The same round trip after EndUpdate ensures the flushed set has been applied
				// before the second client reads.
				Assert.EndsWith("scene.wrl", one.WorldURL);
				Assert.Equal(7, output.GetValue());
			}
		}

		[Fact]
		public void InitializedReachesAClientThatHasSentNothing()
		{
			// The library loaded afresh, so no earlier request of this process has registered the
			// message types; its browser only connects and listens.
			Assembly library = new AssemblyLoadContext("fresh").LoadFromAssemblyPath(typeof(Browser).Assembly.Location);
			// Created straight from the fresh copy, so its types and static state are not shared
			// with the test's BrowserFactory.
			object factory = Activator.CreateInstance(library.GetType("InstantReality.Vrml.EAI.BrowserFactoryImpl"));
			object silent = factory.GetType().GetMethod("GetBrowser").Invoke(factory, new object[] { IPAddress.Loopback, player_.Port });
			Type browserType = library.GetType("Vrml.EAI.Browser");
			EventInfo browserEvent = browserType.GetEvent("BrowserEvent");
			BlockingCollection<int> actions = new BlockingCollection<int>();
			Action<object, EventArgs> handler = Collect(actions);
			// The delegate must match the copy's event handler type, so it is rebuilt from the
			// collector's target and method.
			browserEvent.AddEventHandler(silent, Delegate.CreateDelegate(browserEvent.EventHandlerType, handler.Target, handler.Method));
			try
			{
				using (Browser other = Connect())
					other.LoadURL(Scene(), null);
				Assert.Equal(BrowserEventArgs.INITIALIZED, Next(actions));
			}
			finally
			{
				// Runs in finally, so the silent connection is closed even when the wait fails.
				browserType.GetMethod("Dispose").Invoke(silent, null);
			}
		}

		[Fact]
		public void PlayerGoneGivesConnectionError()
		{
			// A private player, not the class fixture, so killing it leaves the other tests'
			// player running.
			PlayerFixture own = new PlayerFixture();
			using (Browser browser = BrowserFactory.GetBrowser(IPAddress.Loopback, own.Port))
			{
				BlockingCollection<int> actions = new BlockingCollection<int>();
				Action<object, EventArgs> handler = Collect(actions);
				browser.BrowserEvent += (sender, e) => handler(sender, e);
				// Killing the player drops the connection, and the browser reports that as a
				// browser event.
				own.Dispose();
				Assert.Equal(BrowserEventArgs.CONNECTION_ERROR, Next(actions));
			}
		}

		[Fact]
		public void FactoryCanBeSetOnlyOnce()
		{
			// GetBrowser fixes the factory, whatever ran before.
			Connect().Dispose();
			// GetBrowser has fixed the factory, so setting a new one now throws.
			Assert.Throws<VrmlException>(() => BrowserFactory.SetBrowserFactoryImpl(new InstantReality.Vrml.EAI.BrowserFactoryImpl()));
		}
	}
}
