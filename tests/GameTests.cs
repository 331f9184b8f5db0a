/*
 * Tests the Fusion host that sits between the XNA game and a player built from a registered COM
 * library, with RecordingPlayer logging each call as text so a test can compare the exact
 * sequence. Gfx builds one AngryBirdsRio game on a dedicated worker thread, and Gfx.Run carries
 * each test body onto that thread and waits for it. The Game1 tests share that one game, so each
 * clears the call log first and leaves the game active, as it found it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Fusion;
using Fusion.Interop;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Records what the host hands the player.
/// </summary>
public class RecordingPlayer : IPlayer
{
	/// <summary>
	/// Set by every constructor, so it points at the player of the latest Fusion.Game; tests read
	/// it right after constructing one.
	/// </summary>
	public static RecordingPlayer Last;
	public string[] Args;
	public IGraphicsDevice Device;
	public IProxyFactory Factory;
	public List<string> Calls = new List<string>();
	/// <summary>
	/// Returned as it is by SafeToQuit; the game side reads the default 0 as false and 1 as true.
	/// </summary>
	public sbyte Safe;

	public RecordingPlayer() { Last = this; }
	public void Initialize(string[] args, IGraphicsDevice device, IProxyFactory factory) { Args = args; Device = device; Factory = factory; }
	/// <summary>
	/// Logs elapsed before total, both in seconds, so a 250 ms frame at 2 s total logs "Update 0.25
	/// 2".
	/// </summary>
	public void Update(double elapsed, double total) { Calls.Add("Update " + elapsed + " " + total); }
	public void Draw(double elapsed, double total) { Calls.Add("Draw " + elapsed + " " + total); }
	public sbyte SafeToQuit() { return Safe; }
	public void Quit() { Calls.Add("Quit"); }
	public void SetKeyDown(int key, sbyte down) { Calls.Add("Key " + key + " " + down); }
	public void Activate() { Calls.Add("Activate"); }
	public void Deactivate() { Calls.Add("Deactivate"); }
}

/// <summary>
/// Exposes protected members of Game1 so a test can drive a frame or an activation change without
/// the XNA run loop.
/// </summary>
public class TestGame : AngryBirdsRio.Game1
{
	/// <summary>
	/// Update then Draw with the same time, the order of one loop frame.
	/// </summary>
	public void Frame(GameTime time) { Update(time); Draw(time); }
	public void Activate() { OnActivated(this, EventArgs.Empty); }
	public void Deactivate() { OnDeactivated(this, EventArgs.Empty); }
}

/// <summary>
/// The one game of the test run, with a recording player in place of the stand-in, on the one
/// thread that may make GL calls.
/// </summary>
public static class Gfx
{
	static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
	public static TestGame Game;
	public static RecordingPlayer Player;

	static Gfx()
	{
		// The thread and the game touch no field of this class while its static constructor runs.
		BlockingCollection<Action> queue = work;
		// A background thread, so the consumer blocked on an empty queue doesn't keep the process
		// alive.
		new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
		TestGame game = null;
		Run(() =>
		{
			game = new TestGame();
			Fusion.Game.RegisterComDll("Tests.dll");
			// Puts in a Fusion.Game created after Tests.dll is registered, so its player is a
			// RecordingPlayer; if the private field is renamed, GetField returns null and SetValue
			// throws.
			typeof(AngryBirdsRio.Game1).GetField("fusionGame", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(game, new Fusion.Game());
			// The Game1 tests rely on this frame having initialized the player and logged Activate
			// first.
			game.RunOneFrame();
		});
		Game = game;
		// Read after the swap, so this is the player of the replacement Fusion.Game.
		Player = RecordingPlayer.Last;
	}

	/// <summary>
	/// Blocks the caller until action has run on the worker thread, then rethrows any exception
	/// with its original stack trace so failed assertions fail the test. An action already on the
	/// worker thread must not call Run, as it would wait for work that can't start.
	/// </summary>
	public static void Run(Action action)
	{
		ExceptionDispatchInfo error = null;
		var done = new ManualResetEventSlim();
		work.Add(() =>
		{
			try { action(); }
			catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
			// Set after the catch, so the caller is released whether action threw or not.
			done.Set();
		});
		done.Wait();
		error?.Throw();
	}
}

public class GameTests
{
	[Fact]
	public void FusionGameForwardsToTheRegisteredPlayer()
	{
		Fusion.Game.RegisterComDll("Tests.dll");
		var game = new Fusion.Game();
		RecordingPlayer player = RecordingPlayer.Last;
		var device = new GraphicsDeviceProxy(null);
		game.Initialize(new[] { "", "x.lua" }, device);
		Assert.Equal(new[] { "", "x.lua" }, player.Args);
		Assert.Same(device, player.Device);
		Assert.IsType<ProxyFactory>(player.Factory);
		Assert.False(game.SafeToQuit());
		player.Safe = 1;
		Assert.True(game.SafeToQuit());
		// Keys.Back has the value 8 and true is passed as 1, giving "Key 8 1".
		game.SetKeyDown(Keys.Back, true);
		game.SetKeyDown(Keys.Back, false);
		game.Update(0.5, 2);
		Assert.Equal(new[] { "Key 8 1", "Key 8 0", "Update 0.5 2" }, player.Calls);
	}

	[Fact]
	public void Game1StartsThePlayerAndPassesSeconds()
	{
		Gfx.Run(() =>
		{
			Assert.Equal(new[] { "", "config-mango.lua" }, Gfx.Player.Args);
			Assert.IsType<GraphicsDeviceProxy>(Gfx.Player.Device);
			Assert.IsType<ProxyFactory>(Gfx.Player.Factory);
			Assert.Equal("Activate", Gfx.Player.Calls[0]);
			Gfx.Player.Calls.Clear();
			// GameTime takes total first: 2 s total, 250 ms elapsed.
			Gfx.Game.Frame(new GameTime(TimeSpan.FromSeconds(2), TimeSpan.FromMilliseconds(250)));
			Assert.Equal(new[] { "Update 0.25 2", "Draw 0.25 2" }, Gfx.Player.Calls);
		});
	}

	[Fact]
	public void Game1AlternatesActivationAndDrawsNothingWhileDeactivated()
	{
		Gfx.Run(() =>
		{
			var time = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
			Gfx.Player.Calls.Clear();
			// The repeated Deactivate and Activate log nothing, so only changes of state reach the
			// player, and a frame while deactivated updates but doesn't draw.
			Gfx.Game.Deactivate();
			Gfx.Game.Deactivate();
			Gfx.Game.Frame(time);
			Gfx.Game.Activate();
			Gfx.Game.Activate();
			Gfx.Game.Frame(time);
			Assert.Equal(new[] { "Deactivate", "Update 1 1", "Activate", "Update 1 1", "Draw 1 1" }, Gfx.Player.Calls);
		});
	}
}
