using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using Fusion.Interop;

namespace Fusion
{
	/// <summary>
	/// Adapts the XNA GraphicsDevice to the player's IGraphicsDevice; blend, depth and rasterizer
	/// changes are collected in proxies and only reach the device on FlushState.
	/// </summary>
	public class GraphicsDeviceProxy : IGraphicsDevice
	{
		private GraphicsDevice device;
		
		//This is a hack. Fusion calls this delegate function when
		//it needs the current backbuffer to be copied to a texture.
		//The object here (a class in the host application) is responsible for
		//ensuring a backbuffer contains valid data at the time of invocation
		//and returning that backbuffer texture to Fusion.
		public CaptureDelegateFunc captureDelegate { get; set; }
		
		//Flushes all state set via GetBlendState(), Depth-, Rasterizer.
		public void FlushState()
		{
			// Assigning state objects here is what makes proxy changes take effect; callers that
			// skip FlushState draw with whatever state the device last had.
			device.BlendState = blendProxy.BlendState; 
			device.DepthStencilState = depthProxy.DepthStencilState;
			device.RasterizerState = rasterizerProxy.RasterizerState;
		}
		
		public delegate Texture2D CaptureDelegateFunc();
		
		public GraphicsDevice Device
		{
			get
			{
				return device;
			}
		}
		
		private BlendStateProxy blendProxy = new BlendStateProxy();
		private DepthStencilStateProxy depthProxy = new DepthStencilStateProxy();
		private RasterizerStateProxy rasterizerProxy = new RasterizerStateProxy();
		
		//Cache of all shaders.
		private Dictionary<string, IEffect> shaders = new Dictionary<string,IEffect>();
		
		public GraphicsDeviceProxy(GraphicsDevice device)
		{
			this.device = device;
			// Depth testing starts enabled for the player's first flush.
			depthProxy.DepthBufferEnable = 1;
		}
		
		public Fusion.Interop.XnaSurfaceFormat Format
		{
			get { return device.DisplayMode.Format; }
		}
		public int Height
		{
			get { return device.DisplayMode.Height; }
		}
		
		public int Width
		{
			get { return device.DisplayMode.Width; }
		}
		
		public IBlendState GetBlendState()
		{
			return blendProxy;
		}
		
		public IDepthStencilState GetDepthStencilState()
		{
			return depthProxy;
		}
	
		public IRasterizerState GetRasterizerState()
		{
			return rasterizerProxy;
		}
		
		public void Clear(Fusion.Interop.ClearOptions options, Fusion.Interop.XVector4 color, float depth, int stencil)
		{
			// Pending proxy state is pushed before clearing so the clear runs under the same state
			// as the next draw.
			FlushState();
			Microsoft.Xna.Framework.Graphics.ClearOptions xnaOpts = (Microsoft.Xna.Framework.Graphics.ClearOptions)options;
			// The stencil bit is cleared from the options before they reach the device, so only the
			// remaining bits are passed through.
			xnaOpts &= ~Microsoft.Xna.Framework.Graphics.ClearOptions.Stencil;
			device.Clear(xnaOpts, new Vector4(color.x0, color.x1, color.x2, color.x3), depth, stencil);
		}
		
		public void SetRenderTarget(ITexture2D target)
		{
			if (target != null)
			{
				// Only Texture2DProxy targets can be unwrapped to an XNA texture; anything else is
				// rejected rather than silently ignored.
				if (!(target is Texture2DProxy))
					throw new ArgumentException("RenderTarget is not a Texture2DProxy");
								
				// If the wrapped texture is not a RenderTarget2D, the cast gives null and the
				// device falls back to the back buffer.
				device.SetRenderTarget((target as Texture2DProxy).Texture as RenderTarget2D);
			}
			else
				device.SetRenderTarget(null);
		}
		
		public Fusion.Interop.XRect Viewport
		{
			get
			{
				XRect rect;
				Viewport vp = device.Viewport;
				rect.X = vp.X;
				rect.Y = vp.Y;
				rect.Width = vp.Width;
				rect.Height = vp.Height;
				return rect;
			}
			set
			{
				Viewport vp = device.Viewport;
				vp.X = value.X;
				vp.Y = value.Y;
				vp.Width = value.Width;
				vp.Height = value.Height;
				device.Viewport = vp;
			}
		}
		
		/// <summary>
		/// Maps the player's primitive type to XNA; types XNA lacks, such as fans, throw instead of
		/// drawing something different.
		/// </summary>
		public IPrimitive AllocatePrimitive(IVertexFormat format, PrimType primType, int vertices, int indices)
		{
			PrimitiveType type;
			switch (primType)
			{
				case PrimType.LineList: 	type = PrimitiveType.LineList;		break;
				case PrimType.LineStrip:	type = PrimitiveType.LineStrip;		break;
				case PrimType.TriangleList:	type = PrimitiveType.TriangleList;	break;
				case PrimType.TriangleStrip:type = PrimitiveType.TriangleStrip;	break;
				default:
					throw new ArgumentOutOfRangeException("XNA backend does not support primitives of type " + primType);	
			}
			
			return new Primitive(this, type, format, vertices, indices);
		}
		
		public Fusion.Interop.XRect ScissorRect
		{
			get
			{
				XRect rect;
				rect.X = device.ScissorRectangle.X;
				rect.Y = device.ScissorRectangle.Y;
				rect.Width = device.ScissorRectangle.Width;
				rect.Height = device.ScissorRectangle.Height;
				return rect;
			}
			set
			{
				Microsoft.Xna.Framework.Rectangle outputRect = new Microsoft.Xna.Framework.Rectangle();

				//Must ensure scissor rectangle is never outside viewport.
				outputRect.X = Math.Max(value.X, device.Viewport.X);
				outputRect.Y = Math.Max(value.Y, device.Viewport.Y);
				outputRect.Width = Math.Min(value.X + value.Width, device.Viewport.X + device.Viewport.Width) - outputRect.X;
				outputRect.Height = Math.Min(value.Y + value.Height, device.Viewport.Y + device.Viewport.Height) - outputRect.Y;
			
				device.ScissorRectangle = outputRect;
			}
		}
		
		public ITexture2D CreateTexture(int w, int h, sbyte mipmap, XnaSurfaceFormat format, int bpp)
		{
			// A zero bits-per-pixel value would give a texture with no storage, so it is refused
			// here.
			if (bpp == 0)
				throw new ArgumentOutOfRangeException("Tried to create texture with 0 bpp");
				
			// Relies on the implicit conversion from XnaSurfaceFormat to SurfaceFormat.
			return new Texture2DProxy(this, w, h, mipmap != 0, format, bpp);
		}
		
		public ITexture2D CreateRenderTarget(int w, int h, sbyte mipmap, XnaSurfaceFormat format)
		{
			// The requested format is ignored; render targets always copy the back buffer format
			// and depth format so they match the main surface.
			PresentationParameters p = device.PresentationParameters;
			
			// PreserveContents keeps the target's pixels when it is unbound and bound again.
			return new Texture2DProxy(new RenderTarget2D(device, w, h, mipmap != 0, p.BackBufferFormat, p.DepthStencilFormat, 0, RenderTargetUsage.PreserveContents));
		}
		
		public IEffect LoadShader(string name, Fusion.Interop.ShaderOptions opts, Fusion.Interop.Blend srcBlend, Fusion.Interop.Blend dstBlend)
		{
			ShaderOptions options = (ShaderOptions)opts;
			// Shaders are cached by name only, so a later call with the same name and different
			// options or blend factors gets the first effect.
			if (!shaders.ContainsKey(name))
			{
				// Masked shaders need a second texture slot, which only DualTextureEffect
				// provides.
				if ((options & ShaderOptions.Masked) != 0)
				{
					shaders[name] = new DualTextureEffectProxy(this, options, srcBlend, dstBlend);
				}
				else
				{
					shaders[name] = new BasicEffectProxy(this, options, srcBlend, dstBlend);
				}
			}
			
			return shaders[name];
		}

		/// <summary>
		/// Wraps whatever texture the host delegate returns; the delegate must be set before the
		/// player asks for a capture.
		/// </summary>
		public ITexture2D Capture()
		{
			//This method is called when Fusion wants a backbuffer.
			//The object/class is responsible for ensuring the current
			//rendertarget was flushed/read out to backbuffer.
			return new Texture2DProxy(captureDelegate());
		}
		
		public void DebugPrint(string argLine) {}
	}
}
