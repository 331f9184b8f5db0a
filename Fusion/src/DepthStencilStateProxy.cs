using Microsoft.Xna.Framework.Graphics;
using Fusion.Interop;

namespace Fusion
{
	/// <summary>
	/// Keeps the depth setting the player sets; a new XNA state is built only after a change.
	/// </summary>
	public class DepthStencilStateProxy : IDepthStencilState
	{
		private sbyte depthBufferEnable;
		private DepthStencilState state;

		public sbyte DepthBufferEnable { get { return depthBufferEnable; } set { depthBufferEnable = value; state = null; } }

		public DepthStencilState DepthStencilState
		{
			get
			{
				if (state == null)
					state = new DepthStencilState() { DepthBufferEnable = depthBufferEnable != 0 };
				return state;
			}
		}
	}
}
