// Stand-in for the native engine ("the player"): a plain player that drives each backend
// service once in a natural flow, draws a small scene and prints one line for each thing it does.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Fusion.Interop;
using ClearOptions = Fusion.Interop.ClearOptions;

namespace AngryBirdsRio.Native
{
	class QuadFormat : IVertexFormat
	{
		public VertexDataFormat GetDataFormat(VertexDataType dataType)
		{
			switch (dataType)
			{
				case VertexDataType.DT_POSITION: return VertexDataFormat.DF_FLOAT3;
				case VertexDataType.DT_COLOR: return VertexDataFormat.DF_COLOR;
				case VertexDataType.DT_TEXCOORD0: return VertexDataFormat.DF_FLOAT2;
				case VertexDataType.DT_TEXCOORD1: return VertexDataFormat.DF_FLOAT2;
				default: return VertexDataFormat.DF_NONE;
			}
		}
	}

	class LineFormat : IVertexFormat
	{
		public VertexDataFormat GetDataFormat(VertexDataType dataType)
		{
			if (dataType == VertexDataType.DT_POSITION) return VertexDataFormat.DF_FLOAT3;
			if (dataType == VertexDataType.DT_COLOR) return VertexDataFormat.DF_COLOR;
			return VertexDataFormat.DF_NONE;
		}
	}

	public class Player : IPlayer
	{
		IGraphicsDevice device;
		IMarketplace store;
		ITextInput keyboard;
		ITexture2D image, mask, captured;
		IEffect plain, textured, masked;
		IPrimitive quad, lines;
		bool waitingForName, paused, firstDraw = true;

		static void Say(string line)
		{
			Console.WriteLine("player: " + line);
		}

		static GUID GuidOf(Type type)
		{
			byte[] b = type.GUID.ToByteArray();
			return new GUID { Data1 = BitConverter.ToUInt32(b, 0), Data2 = BitConverter.ToUInt16(b, 4), Data3 = BitConverter.ToUInt16(b, 6), Data4 = b[8..] };
		}

		public void Initialize(string[] args, IGraphicsDevice device, IProxyFactory factory)
		{
			this.device = device;
			Say("device " + device.Width + "x" + device.Height + " " + (SurfaceFormat)device.Format);
			foreach (Type service in new[] { typeof(IAudioDevice), typeof(IFileIO), typeof(ILauncher), typeof(ITextInput), typeof(IDeviceInfo), typeof(IMarketplace), typeof(IFlurry) })
				Say(service.Name + " served by " + factory.CreateProxy(GuidOf(service)).GetType().Name);

			ReadConfig((IFileIO)factory.CreateProxy(GuidOf(typeof(IFileIO))), args[1]);

			store = (IMarketplace)factory.CreateProxy(GuidOf(typeof(IMarketplace)));
			Say(store.isTrial() != 0 ? "trial" : "full");

			keyboard = (ITextInput)factory.CreateProxy(GuidOf(typeof(ITextInput)));
			keyboard.EnableKeyboard(1, "Player name", "Type your name", "Player");
			waitingForName = true;

			plain = device.LoadShader("plain", ShaderOptions.MaterialColor, Microsoft.Xna.Framework.Graphics.Blend.SourceAlpha, Microsoft.Xna.Framework.Graphics.Blend.InverseSourceAlpha);
			textured = device.LoadShader("textured", ShaderOptions.Texture | ShaderOptions.Doublesided, Microsoft.Xna.Framework.Graphics.Blend.SourceAlpha, Microsoft.Xna.Framework.Graphics.Blend.InverseSourceAlpha);
			masked = device.LoadShader("masked", ShaderOptions.Masked, Microsoft.Xna.Framework.Graphics.Blend.SourceAlpha, Microsoft.Xna.Framework.Graphics.Blend.InverseSourceAlpha);
			Say("shaders loaded: plain, textured, masked");

			quad = device.AllocatePrimitive(new QuadFormat(), PrimType.TriangleList, 4, 6);
			quad.Lock();
			WriteFloats(quad, VertexDataType.DT_POSITION, 3, -0.5f, -0.5f, 0, 0.5f, -0.5f, 0, 0.5f, 0.5f, 0, -0.5f, 0.5f, 0);
			WriteFloats(quad, VertexDataType.DT_TEXCOORD0, 2, 0, 1, 1, 1, 1, 0, 0, 0);
			WriteFloats(quad, VertexDataType.DT_TEXCOORD1, 2, 0, 1, 1, 1, 1, 0, 0, 0);
			WriteColors(quad, Color.White, Color.White, Color.White, Color.White);
			int indexSize;
			Marshal.Copy(new short[] { 0, 1, 2, 0, 2, 3 }, 0, quad.GetIndexPtr(out indexSize), 6);
			quad.Unlock();
			Say("indexed quad " + Fusion.Primitive.FormatToString(quad.Format) + ", " + indexSize + " index bytes");

			lines = device.AllocatePrimitive(new LineFormat(), PrimType.LineStrip, 5, 0);
			lines.Lock();
			WriteFloats(lines, VertexDataType.DT_POSITION, 3, -0.9f, -0.9f, 0, 0.9f, -0.9f, 0, 0.9f, 0.9f, 0, -0.9f, 0.9f, 0, -0.9f, -0.9f, 0);
			WriteColors(lines, Color.Yellow, Color.Orange, Color.Red, Color.Orange, Color.Yellow);
			lines.Unlock();
			Say("line strip " + Fusion.Primitive.FormatToString(lines.Format));

			image = device.CreateTexture(64, 64, 0, SurfaceFormat.Bgr565, 16);
			XRect whole = new XRect { X = 0, Y = 0, Width = 64, Height = 64 };
			image.Lock(64 * 64 * 2, whole);
			IntPtr pixels = image.GetMemoryBuffer();
			for (int y = 0; y < 64; y++)
				for (int x = 0; x < 64; x++)
					Marshal.WriteInt16(pixels, (y * 64 + x) * 2, (short)(((x / 8 + y / 8) % 2 == 0) ? 0xF800 : 0x07FF));
			image.BlitMemoryBuffer(whole, 0);
			image.Unlock();
			Say("565 texture " + image.Width + "x" + image.Height + " filled");

			mask = device.CreateRenderTarget(64, 64, 0, SurfaceFormat.Color);
			device.SetRenderTarget(mask);
			device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new XVector4(), 1, 0);
			Draw(plain, quad, null, Matrix.CreateRotationZ(MathHelper.PiOver4) * Matrix.CreateScale(1.4f), Matrix.Identity, 1);
			device.SetRenderTarget(null);
			Say("mask drawn into a render target");
		}

		static void WriteFloats(IPrimitive primitive, VertexDataType dt, int perVertex, params float[] values)
		{
			int pitch;
			IntPtr ptr = primitive.GetVertexPtr(dt, out pitch);
			for (int i = 0; i < values.Length / perVertex; i++)
				Marshal.Copy(values, i * perVertex, ptr + i * pitch, perVertex);
		}

		static void WriteColors(IPrimitive primitive, params Color[] colors)
		{
			int pitch;
			IntPtr ptr = primitive.GetVertexPtr(VertexDataType.DT_COLOR, out pitch);
			for (int i = 0; i < colors.Length; i++)
				Marshal.WriteInt32(ptr + i * pitch, (int)colors[i].PackedValue);
		}

		static Matrix44 ToMatrix44(Matrix m)
		{
			return new Matrix44 { M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14, M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24, M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34, M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44 };
		}

		void ReadConfig(IFileIO files, string name)
		{
			IBundleInputStream stream = files.OpenBundleInputStream(name, ReadModeHint.Bulk);
			int size = stream.Available();
			IntPtr memory = Marshal.AllocHGlobal(size);
			int read = stream.Read(memory, size);
			string text = Marshal.PtrToStringUTF8(memory, read);
			Marshal.FreeHGlobal(memory);
			bool seeks = stream.Seek(0, XSeekMode.SeekSet) == 1 && stream.Skip(1) == 1 && stream.Seek(-1, XSeekMode.SeekCur) == 1
				&& stream.Seek(0, XSeekMode.SeekEnd) == 1 && stream.Available() == 0;
			stream.Close();
			Say("read " + name + ": " + read + " bytes, seek " + (seeks ? "ok" : "failed") + ", first line: " + text.Split('\n')[0]);
		}

		void Draw(IEffect effect, IPrimitive primitive, ITexture2D texture, Matrix world, Matrix projection, float alpha)
		{
			Matrix44 m = ToMatrix44(world);
			effect.SetMatrix("WORLDTM", ref m);
			m = ToMatrix44(Matrix.Identity);
			effect.SetMatrix("VIEWTM", ref m);
			m = ToMatrix44(projection);
			effect.SetMatrix("PROJTM", ref m);
			effect.SetFloat("ALPHA_FACTOR", alpha);
			if (texture != null)
				effect.SetTexture(0, texture);
			if (effect == masked)
				effect.SetTexture(1, mask);
			for (int pass = 0; pass < effect.PassCount; pass++)
			{
				effect.BeginPass(pass);
				primitive.Render(0, primitive.Vertices);
			}
		}

		public void Update(double elapsed, double total)
		{
			if (waitingForName && keyboard.IsKeyboardEnabled() == 0)
			{
				waitingForName = false;
				Say("player name: " + keyboard.GetText());
			}
		}

		public void Draw(double elapsed, double total)
		{
			device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, new XVector4 { x0 = 0.4f, x1 = 0.6f, x2 = 0.9f, x3 = 1 }, 1, 0);
			device.Viewport = new XRect { X = 0, Y = 0, Width = device.Width, Height = device.Height };
			device.ScissorRect = new XRect { X = 0, Y = 0, Width = device.Width, Height = device.Height };
			float aspect = (float)device.Width / device.Height;
			Matrix projection = Matrix.CreateOrthographic(2 * aspect, 2, -10, 10);
			if (captured != null)
				Draw(textured, quad, captured, Matrix.CreateScale(2 * aspect, 2, 1), projection, 0.5f);
			else
				Draw(textured, quad, image, Matrix.CreateRotationZ((float)total) * Matrix.CreateTranslation(-0.6f, 0, 0), projection, 1);
			Draw(masked, quad, image, Matrix.CreateTranslation(0.6f, 0, 0), projection, 1);
			Draw(plain, lines, null, Matrix.Identity, projection, 1);
			if (firstDraw)
			{
				firstDraw = false;
				Say("first frame drawn");
			}
			if (paused && captured == null)
			{
				captured = device.Capture();
				Say("screen captured for the pause");
			}
		}

		public sbyte SafeToQuit()
		{
			return paused ? (sbyte)1 : (sbyte)0;
		}

		public void Quit()
		{
			Say("quit");
		}

		public void SetKeyDown(int key, sbyte down)
		{
			Say("key " + (Keys)key + (down != 0 ? " down" : " up"));
			if ((Keys)key == Keys.Back && down != 0 && !paused)
			{
				paused = true;
				Say("paused");
				if (store.isTrial() != 0)
					store.showMarketplace();
			}
		}

		public void Activate()
		{
			Say("activate");
		}

		public void Deactivate()
		{
			Say("deactivate");
		}
	}
}
