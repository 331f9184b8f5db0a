// Stand-in for the phone's GamerServices Guide (MonoGame 3.8 has none): the trial check, the
// store and the on-screen keyboard, which here reads one line of standard input.
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
	public static class Guide
	{
		/// <summary>
		/// Answers trial; only a test's own call sets it otherwise.
		/// </summary>
		public static bool IsTrialMode { get; set; } = true;

		public static void ShowMarketplace(PlayerIndex player)
		{
			Console.WriteLine("Guide: the store opens");
		}

		/// <summary>
		/// Prints the request and reads one line of standard input on a background task; the
		/// result is null when there is no input.
		/// </summary>
		public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
		{
			Console.WriteLine("Guide: keyboard '{0}': {1} [{2}]", title, description, defaultText);
			System.IO.TextReader input = Console.In;
			var task = Task.Factory.StartNew(s => input.ReadLine(), state);
			if (callback != null)
				task.ContinueWith(t => callback(t));
			return task;
		}

		public static string EndShowKeyboardInput(IAsyncResult result)
		{
			return ((Task<string>)result).Result;
		}
	}
}
