using Microsoft.Xna.Framework.Graphics;
using Fusion.Interop;

namespace Fusion
{
	/// <summary>
	/// Keeps the blend factors the player sets; a new XNA state is built only after a change, as
	/// XNA state objects can't change once the device has used them.
	/// </summary>
	public class BlendStateProxy : IBlendState
	{
		private Fusion.Interop.Blend alphaSource, alphaDestination, colorSource, colorDestination;
		private BlendState state;

		public Fusion.Interop.Blend AlphaSourceBlend { get { return alphaSource; } set { alphaSource = value; state = null; } }
		public Fusion.Interop.Blend AlphaDestinationBlend { get { return alphaDestination; } set { alphaDestination = value; state = null; } }
		public Fusion.Interop.Blend ColorSourceBlend { get { return colorSource; } set { colorSource = value; state = null; } }
		public Fusion.Interop.Blend ColorDestinationBlend { get { return colorDestination; } set { colorDestination = value; state = null; } }

		public BlendState BlendState
		{
			get
			{
				if (state == null)
					state = new BlendState() { AlphaSourceBlend = alphaSource, AlphaDestinationBlend = alphaDestination, ColorSourceBlend = colorSource, ColorDestinationBlend = colorDestination };
				return state;
			}
		}
	}
}
