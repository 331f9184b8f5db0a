using Microsoft.Xna.Framework.Graphics;
using Fusion.Interop;

namespace Fusion
{
	/// <summary>
	/// Keeps the cull mode the player sets; a new XNA state is built only after a change.
	/// </summary>
	public class RasterizerStateProxy : IRasterizerState
	{
		private Fusion.Interop.CullMode cullMode;
		private RasterizerState state;

		public Fusion.Interop.CullMode CullMode { get { return cullMode; } set { cullMode = value; state = null; } }

		public RasterizerState RasterizerState
		{
			get
			{
				if (state == null)
					state = new RasterizerState() { CullMode = (Microsoft.Xna.Framework.Graphics.CullMode)cullMode };
				return state;
			}
		}
	}
}
