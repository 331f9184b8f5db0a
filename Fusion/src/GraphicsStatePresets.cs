/*
 * Shared device state objects for stencil masking. StencilAlways marks drawn pixels in the stencil
 * buffer, and the two keep states then pass only where the stencil is nonzero or zero. NoColorDraw
 * lets a pass touch the stencil without changing colour, and ColorDraw applies alpha blending.
 * Each object is built on first access, and the same instance is returned on later accesses.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Fusion
{
	public static class GraphicsStatePresets
	{
		private static DepthStencilState stencilAlways;
		public static DepthStencilState StencilAlways
		{
			get
			{
				if (stencilAlways == null)
				{
					// Depth testing is off so the mask covers every drawn pixel whatever the depth
					// buffer holds. Replace stores ReferenceStencil, 1, in each pixel that passes.
					stencilAlways = new DepthStencilState()
					{
						StencilEnable=true,
						StencilFunction = CompareFunction.Always,
						StencilPass = StencilOperation.Replace,
						ReferenceStencil = 1,
						DepthBufferEnable = false
					};
				}
				
				return stencilAlways;
			}
		}
		
		private static DepthStencilState stencilKeepIfNotZero;
		public static DepthStencilState StencilKeepIfNotZero
		{
			get
			{
				if (stencilKeepIfNotZero == null)
				{
					// NotEqual against reference 0 passes where the stored stencil is nonzero,
					// such as inside a mask written by StencilAlways. Keep leaves the mask
					// unchanged.
					stencilKeepIfNotZero = new DepthStencilState()
					{
						StencilEnable=true,
						StencilFunction = CompareFunction.NotEqual,
						StencilPass = StencilOperation.Keep,
						ReferenceStencil = 0,
						DepthBufferEnable = false
					};
				}
				
				return stencilKeepIfNotZero;
			}
		}
		
		private static DepthStencilState stencilKeepIfZero;
		public static DepthStencilState StencilKeepIfZero
		{
			get
			{
				if (stencilKeepIfZero == null)
				{
					// Equal against 0 passes only where nothing was masked, the inverse of
					// StencilKeepIfNotZero.
					stencilKeepIfZero = new DepthStencilState()
					{
						StencilEnable=true,
						StencilFunction = CompareFunction.Equal,
						StencilPass = StencilOperation.Keep,
						ReferenceStencil = 0,
						DepthBufferEnable = false
					};
				}
				
				return stencilKeepIfZero;
			}
		}
		
		private static BlendState noColorDraw;
		public static BlendState NoColorDraw
		{
			get
			{
				if (noColorDraw == null)
				{
					// ColorWriteChannels.None blocks colour writes. The Zero and One blend factors
					// would also leave the destination unchanged.
					noColorDraw = new BlendState()
					{
						ColorWriteChannels = ColorWriteChannels.None,
						AlphaSourceBlend = Blend.Zero,
						AlphaDestinationBlend = Blend.One,
						ColorSourceBlend = Blend.Zero,
						ColorDestinationBlend = Blend.One
					};
				}
				return noColorDraw;
			}
		}
		
		private static BlendState colorDraw;
		public static BlendState ColorDraw
		{
			get
			{
				if (colorDraw == null)
				{
					// Alpha blending: result = source × source alpha + destination × (1 − source
					// alpha), for both colour and alpha.
					colorDraw = new BlendState()
					{
						ColorWriteChannels = ColorWriteChannels.All,
						AlphaSourceBlend = Blend.SourceAlpha,
						AlphaDestinationBlend = Blend.InverseSourceAlpha,
						ColorSourceBlend = Blend.SourceAlpha,
						ColorDestinationBlend = Blend.InverseSourceAlpha
					};
				}
				return colorDraw;
			}
		}
	}
}
