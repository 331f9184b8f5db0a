/*
 * Shows the on-screen keyboard through the Guide and keeps the last accepted text. EnableKeyboard
 * starts an asynchronous prompt, and the completion callback stores non-empty input and clears the
 * enabled flag.
 */
using System;
using Fusion.Interop;

namespace Fusion
{
	public class TextInputProxy : ITextInput
	{
		private bool m_isKeyboardEnabled = false;
		private string m_text;
		private IAsyncResult m_keyboardResult;

		public void EnableKeyboard(sbyte enable, string title, string description, string defaultText)
		{
			// The text resets to the default on every call, whether enabling or disabling.
			m_text = defaultText;

			// Only a nonzero request while no prompt is showing starts a new one; enabling again
			// while one is showing closes it instead.
			if (m_isKeyboardEnabled == false && enable != 0)
			{
				m_isKeyboardEnabled = true;
				m_keyboardResult = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowKeyboardInput(Microsoft.Xna.Framework.PlayerIndex.One, title, description, defaultText, new AsyncCallback(OnEndKeyboard), null);
				return;
			}
			else if (m_isKeyboardEnabled == true)
			{
				// Closing a prompt that is still showing ends it here rather than waiting for the
				// callback.
				Microsoft.Xna.Framework.GamerServices.Guide.EndShowKeyboardInput(m_keyboardResult);
			}

			m_isKeyboardEnabled = false;
		}

		public string GetText()
		{
			return m_text;
		}

		public sbyte IsKeyboardEnabled()
		{
			if (m_isKeyboardEnabled == true)
			{
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Empty or null input leaves the stored text unchanged, so the default text survives a
		/// cancelled prompt.
		/// </summary>
		private void OnEndKeyboard(IAsyncResult result)
		{
			if (Microsoft.Xna.Framework.GamerServices.Guide.EndShowKeyboardInput(result) != null &&
				Microsoft.Xna.Framework.GamerServices.Guide.EndShowKeyboardInput(result) != string.Empty &&
				Microsoft.Xna.Framework.GamerServices.Guide.EndShowKeyboardInput(result).Length > 0)
			{
				m_text = Microsoft.Xna.Framework.GamerServices.Guide.EndShowKeyboardInput(result);
			}

			m_isKeyboardEnabled = false;
		}
	}
}
