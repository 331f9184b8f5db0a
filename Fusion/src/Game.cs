using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Fusion.Interop;

namespace Fusion
{
	/// <summary>
	/// The host's side of the player: creates the player from the registered DLL and forwards the
	/// host's calls to it.
	/// </summary>
	public class Game
	{
		private static Assembly playerDll;
		private IPlayer player;

		/// <summary>
		/// There is no COM here: the DLL is loaded from the program's folder.
		/// </summary>
		public static void RegisterComDll(string dllName)
		{
			playerDll = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, dllName));
		}

		public Game()
		{
			Type playerType = playerDll.GetTypes().First(t => typeof(IPlayer).IsAssignableFrom(t) && !t.IsAbstract);
			player = (IPlayer)Activator.CreateInstance(playerType);
		}

		public void Initialize(string[] args, GraphicsDeviceProxy device)
		{
			player.Initialize(args, device, new ProxyFactory());
		}

		public void Update(double elapsed, double total)
		{
			player.Update(elapsed, total);
		}

		public void Draw(double elapsed, double total)
		{
			player.Draw(elapsed, total);
		}

		public bool SafeToQuit()
		{
			return player.SafeToQuit() != 0;
		}

		public void Quit()
		{
			player.Quit();
		}

		public void SetKeyDown(Keys key, bool down)
		{
			player.SetKeyDown((int)key, down ? (sbyte)1 : (sbyte)0);
		}

		public void activate()
		{
			player.Activate();
		}

		public void deactivate()
		{
			player.Deactivate();
		}
	}
}
