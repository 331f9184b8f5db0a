/*
 * Wraps an XNA texture behind the interop texture interface and moves pixel data through a locked
 * byte buffer. Lock allocates the buffer, GetMemoryBuffer hands out its pointer, and
 * GetTextureData or BlitMemoryBuffer copy texture data into or out of it. Unlock releases the
 * buffer, so the copy methods throw unless called between Lock and Unlock.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Fusion.Interop;

namespace Fusion
{
	public sealed class Texture2DProxy : ITexture2D, IDisposable
	{
		Buffer<byte> memoryBuffer;
		int width;
		int height;
		int bpp;
		SurfaceFormat format;
		GraphicsDevice device;
		public Texture2D Texture { get; private set; }

		public Texture2DProxy(Texture2D copy)
		{
			Texture = copy;
			width = copy.Width;
			height = copy.Height;
			format = copy.Format;
			device = copy.GraphicsDevice;
			// A wrapped existing texture is assumed to use 16 bits per pixel when Lock sizes its
			// buffer.
			bpp = 16;
		}

		public Texture2DProxy(GraphicsDeviceProxy deviceProxy, int width, int height, bool mipmap, SurfaceFormat format, int bpp)
		{
			device = deviceProxy.Device;
			Texture = new Texture2D(device, width, height, mipmap, format);
			this.width = width;
			this.height = height;
			this.bpp = bpp;
			this.format = format;
		}

		public void Dispose()
		{
			if (memoryBuffer != null && memoryBuffer.IsLocked)
			{
				memoryBuffer.Unlock();
				memoryBuffer = null;
			}
			
			if (Texture != null)
			{
				Texture.Dispose();
				Texture = null;
			}
		}

		public void BlitMemoryBuffer(XRect argRect, int miplevel)
		{
			if (memoryBuffer == null || !memoryBuffer.IsLocked)
			{
				throw new System.InvalidOperationException("ITexture2D object must be locked before calling BlitMemoryBuffer");
			}

			Rectangle rect = new Rectangle(argRect.X, argRect.Y, argRect.Width, argRect.Height);
			// The whole locked buffer is written into the given rectangle of the chosen mip level.
			Texture.SetData(miplevel, rect, memoryBuffer.Data, 0, memoryBuffer.Length);
		}

		public void GetTextureData()
		{
			if (memoryBuffer == null || !memoryBuffer.IsLocked)
			{
				throw new System.InvalidOperationException("ITexture2D object must be locked before calling GetTextureData");
			}

			Texture.GetData(memoryBuffer.Data);
		}

		public IntPtr GetMemoryBuffer()
		{
			if (memoryBuffer == null || !memoryBuffer.IsLocked)
			{
				throw new System.InvalidOperationException("ITexture2D object must be locked before calling GetMemoryBuffer");
			}

			return memoryBuffer.Pointer;
		}

		public void Lock(int size, XRect argRect)
		{
			int pixels = argRect.Width * argRect.Height;
			// The buffer holds at least one full rectangle of pixels; for a 16 by 16 rectangle at
			// 32 bits per pixel that is 1024 bytes, even if size asks for 512.
			int lockSize = Math.Max(size, pixels * bpp / 8);

			memoryBuffer = new Buffer<byte>(lockSize);
			memoryBuffer.Lock();
		}

		/// <summary>
		/// Drops the buffer, so the pointer from GetMemoryBuffer must not be used afterwards.
		/// </summary>
		public void Unlock()
		{
			memoryBuffer.Unlock();
			memoryBuffer = null;
		}

		public int Height { get { return height; } }
		public int Width { get { return width; } }
		public XnaSurfaceFormat Format { get { return format; } }
	}
}
