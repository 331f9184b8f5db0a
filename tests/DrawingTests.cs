/*
 * Tests the device proxy the player was given, each test passing its steps to Gfx.Run as a lambda,
 * and checks the outcome on the underlying XNA device or by reading pixels back. Shape, Quad and
 * Pixel all work in clip space from -1 to 1, so a test's positions and its checks line up. Plain
 * blends One/Zero, so drawn colours land unchanged and can be compared exactly.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Fusion;
using Fusion.Interop;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Blend = Microsoft.Xna.Framework.Graphics.Blend;
using ClearOptions = Fusion.Interop.ClearOptions;
using CullMode = Fusion.Interop.CullMode;
using ShaderOptions = Fusion.Interop.ShaderOptions;

/// <summary>
/// Draws through the device proxy that Game1 handed the player, and reads the pixels back.
/// </summary>
public class DrawingTests
{
	/// <summary>
	/// The cast throws if the player holds any other IGraphicsDevice.
	/// </summary>
	static GraphicsDeviceProxy Proxy { get { return (GraphicsDeviceProxy)Gfx.Player.Device; } }
	static GraphicsDevice Device { get { return Proxy.Device; } }

	/// <summary>
	/// Two floats for the position and for both texture sets, a packed colour, and nothing else;
	/// Shape writes exactly these streams.
	/// </summary>
	class Format : IVertexFormat
	{
		public VertexDataFormat GetDataFormat(VertexDataType dataType)
		{
			switch (dataType)
			{
				case VertexDataType.DT_POSITION: case VertexDataType.DT_TEXCOORD0: case VertexDataType.DT_TEXCOORD1: return VertexDataFormat.DF_FLOAT2;
				case VertexDataType.DT_COLOR: return VertexDataFormat.DF_COLOR;
				default: return VertexDataFormat.DF_NONE;
			}
		}
	}

	/// <summary>
	/// An ITexture2D made at run time that the device did not create; every call on it returns
	/// null.
	/// </summary>
	public class NotAProxy : DispatchProxy
	{
		protected override object Invoke(MethodInfo method, object[] args) { return null; }
	}

	/// <summary>
	/// A shape in clip space, its texture coordinates spanning the screen.
	/// </summary>
	static IPrimitive Shape(PrimType type, Color color, short[] indices, params float[] xy)
	{
		// Each vertex takes two floats, so eight coordinates make four vertices; null indices
		// allocate none.
		IPrimitive shape = Proxy.AllocatePrimitive(new Format(), type, xy.Length / 2, indices == null ? 0 : indices.Length);
		shape.Lock();
		int pitch, colorPitch, uvPitch;
		IntPtr position = shape.GetVertexPtr(VertexDataType.DT_POSITION, out pitch);
		IntPtr colors = shape.GetVertexPtr(VertexDataType.DT_COLOR, out colorPitch);
		IntPtr uv = shape.GetVertexPtr(VertexDataType.DT_TEXCOORD0, out uvPitch);
		IntPtr uv1 = shape.GetVertexPtr(VertexDataType.DT_TEXCOORD1, out uvPitch);
		for (int i = 0; i < xy.Length / 2; i++)
		{
			Marshal.Copy(xy, 2 * i, position + i * pitch, 2);
			// Maps clip space to texture space with v flipped: (-1, 1) gives (0, 0) and (1, -1)
			// gives (1, 1).
			float[] texcoord = { (xy[2 * i] + 1) / 2, (1 - xy[2 * i + 1]) / 2 };
			Marshal.Copy(texcoord, 0, uv + i * uvPitch, 2);
			Marshal.Copy(texcoord, 0, uv1 + i * uvPitch, 2);
			Marshal.WriteInt32(colors + i * colorPitch, (int)color.PackedValue);
		}
		if (indices != null)
			Marshal.Copy(indices, 0, shape.GetIndexPtr(out pitch), indices.Length);
		shape.Unlock();
		return shape;
	}

	static IPrimitive Quad(Color color, float x0, float y0, float x1, float y1, params short[] indices)
	{
		// Corners run (x0,y0), (x1,y0), (x1,y1), (x0,y1); the default list covers both triangles,
		// and a list given by the caller replaces it.
		return Shape(PrimType.TriangleList, color, indices.Length > 0 ? indices : new short[] { 0, 1, 2, 0, 2, 3 }, x0, y0, x1, y0, x1, y1, x0, y1);
	}

	static void Draw(IEffect effect, IPrimitive shape)
	{
		// BeginPass comes before each Render, so the pass's states are on the device when it
		// draws.
		for (int i = 0; i < effect.PassCount; i++)
		{
			effect.BeginPass(i);
			shape.Render(0, shape.Vertices);
		}
	}

	static IEffect Plain()
	{
		return Proxy.LoadShader("plain", ShaderOptions.MaterialColor, Blend.One, Blend.Zero);
	}

	static void Clear(Color color)
	{
		Vector4 c = color.ToVector4();
		Proxy.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new XVector4 { x0 = c.X, x1 = c.Y, x2 = c.Z, x3 = c.W }, 1, 0);
	}

	/// <summary>
	/// The back buffer's pixel at a point given in clip space.
	/// </summary>
	static Color Pixel(float x, float y)
	{
		var pixel = new Color[1];
		PresentationParameters pp = Device.PresentationParameters;
		// Converts clip space to pixels with y flipped: on an 800x480 buffer, (0, 0) reads pixel
		// (400, 240) and (-0.6, 0) reads pixel (160, 240).
		Device.GetBackBufferData(new Rectangle((int)((x + 1) / 2 * pp.BackBufferWidth), (int)((1 - y) / 2 * pp.BackBufferHeight), 1, 1), pixel, 0, 1);
		return pixel[0];
	}

	static ITexture2D Filled(Color color)
	{
		// A 4x4 target cleared to the colour; resetting to null sends later drawing back to the
		// back buffer.
		ITexture2D target = Proxy.CreateRenderTarget(4, 4, 0, SurfaceFormat.Color);
		Proxy.SetRenderTarget(target);
		Clear(color);
		Proxy.SetRenderTarget(null);
		return target;
	}

	[Fact]
	public void StateReachesTheDeviceOnFlushOrClear()
	{
		Gfx.Run(() =>
		{
			Proxy.GetRasterizerState().CullMode = CullMode.CullClockwiseFace;
			Proxy.GetBlendState().ColorSourceBlend = Blend.DestinationColor;
			Proxy.GetDepthStencilState().DepthBufferEnable = 0;
			// The setters only store values, so the device still has its old cull mode here.
			Assert.NotEqual(Microsoft.Xna.Framework.Graphics.CullMode.CullClockwiseFace, Device.RasterizerState.CullMode);
			Proxy.FlushState();
			Assert.Equal(Microsoft.Xna.Framework.Graphics.CullMode.CullClockwiseFace, Device.RasterizerState.CullMode);
			Assert.Equal(Blend.DestinationColor, Device.BlendState.ColorSourceBlend);
			Assert.False(Device.DepthStencilState.DepthBufferEnable);
			Proxy.GetRasterizerState().CullMode = CullMode.None;
			Proxy.GetDepthStencilState().DepthBufferEnable = 1;
			// Clear applies the pending cull and depth changes without a FlushState; with x0 and
			// x3 set, the clear colour is opaque red.
			Proxy.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, new XVector4 { x0 = 1, x3 = 1 }, 1, 0);
			Assert.Equal(Microsoft.Xna.Framework.Graphics.CullMode.None, Device.RasterizerState.CullMode);
			Assert.True(Device.DepthStencilState.DepthBufferEnable);
			Assert.Equal(Color.Red, Pixel(0, 0));
		});
	}

	[Fact]
	public void ScissorStaysInsideTheViewport()
	{
		Gfx.Run(() =>
		{
			// Kept and restored below, so later tests draw on the whole screen again.
			XRect screen = Proxy.Viewport;
			Proxy.Viewport = new XRect { X = 10, Y = 20, Width = 100, Height = 50 };
			// Clipped to the viewport, so it reads back as 10,20,100,50; the next rectangle is cut
			// at x 110 and y 70, leaving 60 by 40.
			Proxy.ScissorRect = new XRect { X = 0, Y = 0, Width = 500, Height = 500 };
			XRect scissor = Proxy.ScissorRect;
			Proxy.ScissorRect = new XRect { X = 50, Y = 30, Width = 100, Height = 100 };
			XRect offset = Proxy.ScissorRect;
			Proxy.Viewport = screen;
			Assert.Equal(new XRect { X = 10, Y = 20, Width = 100, Height = 50 }, scissor);
			Assert.Equal(new XRect { X = 50, Y = 30, Width = 60, Height = 40 }, offset);
		});
	}

	[Fact]
	public void RenderTargetsAndCaptures()
	{
		Gfx.Run(() =>
		{
			ITexture2D target = Filled(Color.Lime);
			// Clearing the back buffer after Filled must leave the target's lime pixels alone.
			Clear(Color.Blue);
			var pixels = new Color[16];
			((Texture2DProxy)target).Texture.GetData(pixels);
			Assert.All(pixels, p => Assert.Equal(Color.Lime, p));
			Assert.Throws<ArgumentException>(() => Proxy.SetRenderTarget(DispatchProxy.Create<ITexture2D, NotAProxy>()));

			// The capture copies the back buffer, so its middle pixel is the blue just cleared.
			ITexture2D shot = Proxy.Capture();
			pixels = new Color[shot.Width * shot.Height];
			((Texture2DProxy)shot).Texture.GetData(pixels);
			Assert.Equal(Color.Blue, pixels[pixels.Length / 2]);
		});
	}

	[Fact]
	public void TexturePixelsRoundTripWhileLocked()
	{
		Gfx.Run(() =>
		{
			ITexture2D texture = Proxy.CreateTexture(4, 4, 0, SurfaceFormat.Bgr565, 16);
			XRect all = new XRect { Width = 4, Height = 4 };
			Assert.Throws<InvalidOperationException>(() => texture.GetMemoryBuffer());
			Assert.Throws<InvalidOperationException>(() => texture.BlitMemoryBuffer(all, 0));
			Assert.Throws<InvalidOperationException>(() => texture.GetTextureData());
			short[] written = new short[16], read = new short[16];
			for (int i = 0; i < 16; i++)
				written[i] = (short)(i * 4001);
			texture.Lock(0, all);
			Marshal.Copy(written, 0, texture.GetMemoryBuffer(), 16);
			texture.BlitMemoryBuffer(all, 0);
			texture.Unlock();
			// A second lock reads back from the texture, so a match proves the blit stored the
			// data.
			texture.Lock(0, all);
			texture.GetTextureData();
			Marshal.Copy(texture.GetMemoryBuffer(), read, 0, 16);
			texture.Unlock();
			Assert.Equal(written, read);
			Assert.Throws<InvalidOperationException>(() => texture.GetMemoryBuffer());
			Assert.Throws<ArgumentOutOfRangeException>(() => Proxy.CreateTexture(4, 4, 0, SurfaceFormat.Bgr565, 0));
		});
	}

	[Fact]
	public void PrimitivesColourWhatTheyCover()
	{
		Gfx.Run(() =>
		{
			Clear(Color.Black);
			IEffect plain = Plain();
			Draw(plain, Quad(Color.Red, -0.9f, -0.5f, -0.4f, 0.5f));
			// Only the upper left half of this quad, by an index list unlike the first one's.
			Draw(plain, Quad(Color.Lime, -0.3f, -0.5f, 0.3f, 0.5f, 0, 2, 3));
			// Four strip vertices make two triangles spanning x 0.4 to 0.9, so the sample at 0.95
			// stays black.
			IPrimitive strip = Shape(PrimType.TriangleStrip, Color.Blue, null, 0.4f, -0.5f, 0.4f, 0.5f, 0.9f, -0.5f, 0.9f, 0.5f);
			Draw(plain, strip);
			Assert.Equal(Color.Red, Pixel(-0.6f, 0));
			Assert.Equal(Color.Lime, Pixel(-0.2f, 0.4f));
			Assert.Equal(Color.Black, Pixel(0.2f, -0.4f));
			Assert.Equal(Color.Blue, Pixel(0.6f, 0));
			Assert.Equal(Color.Black, Pixel(0.95f, 0));
			// A vertex range that starts past the first triangle draws only the second one.
			plain.BeginPass(0);
			// Six vertices make two triangles: vertices 0 to 2 at the upper left and 3 to 5 at the
			// upper right, each containing its sample point at y 0.65.
			Shape(PrimType.TriangleList, Color.Red, null, -0.9f, 0.6f, -0.4f, 0.6f, -0.4f, 0.9f, 0.4f, 0.6f, 0.9f, 0.6f, 0.9f, 0.9f).Render(3, 6);
			Assert.Equal(Color.Black, Pixel(-0.5f, 0.65f));
			Assert.Equal(Color.Red, Pixel(0.8f, 0.65f));

			int size;
			strip.Lock();
			// With no indices allocated, the index pointer is zero and its size 0.
			Assert.Equal(IntPtr.Zero, strip.GetIndexPtr(out size));
			Assert.Equal(0, size);
			// Deallocating while locked throws; after Unlock it succeeds.
			Assert.Throws<InvalidOperationException>(() => strip.Deallocate());
			strip.Unlock();
			strip.Deallocate();
			Assert.Throws<ArgumentOutOfRangeException>(() => Proxy.AllocatePrimitive(new Format(), PrimType.TriangleFan, 4, 0));
		});
	}

	[Fact]
	public void ShaderSettingsChangeWhatIsDrawn()
	{
		Gfx.Run(() =>
		{
			IEffect textured = Proxy.LoadShader("textured", ShaderOptions.Texture | ShaderOptions.Doublesided, Blend.SourceAlpha, Blend.InverseSourceAlpha);
			// Same name, same object, though the options and blends differ; the first load's
			// settings stand.
			Assert.Same(textured, Proxy.LoadShader("textured", ShaderOptions.Masked, Blend.One, Blend.Zero));
			Assert.IsType<DualTextureEffectProxy>(Proxy.LoadShader("masked", ShaderOptions.Masked, Blend.One, Blend.Zero));

			Clear(Color.Black);
			Proxy.GetRasterizerState().CullMode = CullMode.CullClockwiseFace;
			// Identity with M41 = 0.5 moves the quad's centre from 0 to 0.5, so (0.5, 0) is
			// covered and (0, 0) stays black.
			Matrix44 world = new Matrix44 { M11 = 1, M22 = 1, M33 = 1, M44 = 1, M41 = 0.5f };
			textured.SetMatrix("WORLDTM", ref world);
			textured.SetTexture(0, Filled(Color.Lime));
			textured.SetFloat("ALPHA_FACTOR", 0.5f);
			Draw(textured, Quad(Color.White, -0.2f, -0.2f, 0.2f, 0.2f));
			Assert.Equal(Blend.SourceAlpha, Device.BlendState.ColorSourceBlend);
			Assert.Equal(Blend.InverseSourceAlpha, Device.BlendState.AlphaDestinationBlend);
			// Doublesided turns culling off while this effect draws, despite the clockwise cull
			// set above.
			Assert.Equal(Microsoft.Xna.Framework.Graphics.CullMode.None, Device.RasterizerState.CullMode);
			// A single-sided effect after it culls again as the player set.
			Plain().BeginPass(0);
			Assert.Equal(Microsoft.Xna.Framework.Graphics.CullMode.CullClockwiseFace, Device.RasterizerState.CullMode);
			Proxy.GetRasterizerState().CullMode = CullMode.None;
			Color moved = Pixel(0.5f, 0);
			Assert.Equal(Color.Black, Pixel(0, 0));
			// BasicEffect multiplies the colour by alpha, and the blend does again.
			Assert.InRange(moved.G, 60, 68);
			Assert.Equal(0, moved.R);
		});
	}

	[Fact]
	public void StencilPresetsLimitDrawingToAShape()
	{
		Gfx.Run(() =>
		{
			Assert.Same(GraphicsStatePresets.StencilAlways, GraphicsStatePresets.StencilAlways);
			// Depth24Stencil8 gives the target a stencil buffer for the presets to use.
			var target = new RenderTarget2D(Device, 8, 8, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
			Device.SetRenderTarget(target);
			Device.Clear(Microsoft.Xna.Framework.Graphics.ClearOptions.Target | Microsoft.Xna.Framework.Graphics.ClearOptions.Stencil, Color.Black, 1, 0);
			IEffect plain = Plain();
			plain.BeginPass(0);
			// Set after BeginPass, which sets device states itself, so these presets are the ones
			// in force.
			Device.DepthStencilState = GraphicsStatePresets.StencilAlways;
			Device.BlendState = GraphicsStatePresets.NoColorDraw;
			// Marks the stencil over the left half without changing any colour.
			Quad(Color.White, -1, -1, 0, 1).Render(0, 4);
			plain.BeginPass(0);
			Device.DepthStencilState = GraphicsStatePresets.StencilKeepIfNotZero;
			Device.BlendState = GraphicsStatePresets.ColorDraw;
			// Covers the whole target, but red lands only where the stencil was marked.
			Quad(Color.Red, -1, -1, 1, 1).Render(0, 4);
			Device.SetRenderTarget(null);
			var pixels = new Color[64];
			target.GetData(pixels);
			// Index 8 * 4 + 1 is row 4, column 1, inside the marked left half; column 6 lies
			// outside it.
			Assert.Equal(Color.Red, pixels[8 * 4 + 1]);
			Assert.Equal(Color.Black, pixels[8 * 4 + 6]);
		});
	}
}
