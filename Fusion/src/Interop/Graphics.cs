/*
 * Declares the interfaces across which the host and the player talk. The device hands the player
 * state objects, textures, render targets, primitives and effects, while the player supplies
 * IPlayer for the host to drive and IVertexFormat to describe its vertices. Booleans cross as
 * sbyte, with nonzero meaning true. The callers shown lock a texture or primitive before using its
 * memory pointers and unlock it afterwards.
 */
using System;

namespace Fusion.Interop
{
	public interface IGraphicsDevice
	{
		XnaSurfaceFormat Format { get; }
		int Width { get; }
		int Height { get; }
		XRect Viewport { get; set; }
		/// <summary>
		/// Reads back clipped to the viewport: with a viewport of 10,20,100,50, setting
		/// 50,30,100,100 gives 50,30,60,40.
		/// </summary>
		XRect ScissorRect { get; set; }
		/// <summary>
		/// State set through the Get...State objects reaches the XNA device here or on Clear, not
		/// when it is set.
		/// </summary>
		void FlushState();
		IBlendState GetBlendState();
		IDepthStencilState GetDepthStencilState();
		IRasterizerState GetRasterizerState();
		void Clear(ClearOptions options, XVector4 color, float depth, int stencil);
		void SetRenderTarget(ITexture2D target);
		/// <summary>
		/// With zero indices the primitive has no index data, and GetIndexPtr yields a zero pointer
		/// and a size of 0.
		/// </summary>
		IPrimitive AllocatePrimitive(IVertexFormat format, PrimType primType, int vertices, int indices);
		ITexture2D CreateTexture(int w, int h, sbyte mipmap, XnaSurfaceFormat format, int bpp);
		ITexture2D CreateRenderTarget(int w, int h, sbyte mipmap, XnaSurfaceFormat format);
		/// <summary>
		/// A name already loaded returns the first effect, whatever options and blends are passed
		/// again.
		/// </summary>
		IEffect LoadShader(string name, ShaderOptions opts, Blend srcBlend, Blend dstBlend);
		ITexture2D Capture();
		void DebugPrint(string argLine);
	}

	public interface IBlendState
	{
		Blend AlphaSourceBlend { get; set; }
		Blend AlphaDestinationBlend { get; set; }
		Blend ColorSourceBlend { get; set; }
		Blend ColorDestinationBlend { get; set; }
	}

	public interface IDepthStencilState
	{
		sbyte DepthBufferEnable { get; set; }
	}

	public interface IRasterizerState
	{
		CullMode CullMode { get; set; }
	}

	public interface ITexture2D
	{
		int Width { get; }
		int Height { get; }
		XnaSurfaceFormat Format { get; }
		void Lock(int size, XRect argRect);
		void Unlock();
		IntPtr GetMemoryBuffer();
		/// <summary>
		/// Copies the locked memory into the texture; GetTextureData copies the other way.
		/// </summary>
		void BlitMemoryBuffer(XRect argRect, int miplevel);
		void GetTextureData();
	}

	/// <summary>
	/// Implemented by the player: tells which format each vertex stream has, DF_NONE for none.
	/// </summary>
	public interface IVertexFormat
	{
		VertexDataFormat GetDataFormat(VertexDataType dataType);
	}

	public interface IPrimitive
	{
		IVertexFormat Format { get; }
		int Indices { get; }
		int Vertices { get; }
		void Lock();
		void Unlock();
		IntPtr GetVertexPtr(VertexDataType dt, out int pitch);
		IntPtr GetIndexPtr(out int indexsize);
		void Render(int vertexBegin, int vertexEnd);
		void Deallocate();
	}

	public interface IEffect
	{
		int PassCount { get; }
		void BeginPass(int index);
		void SetMatrix(string name, ref Matrix44 value);
		void SetFloat(string name, float value);
		void SetTexture(int texid, ITexture2D argTexture);
		void SetBool(string name, sbyte value);
		void SetInt(string name, int value);
		void SetVector2(string name, ref XVector2 value);
		void SetVector3(string name, ref XVector3 value);
		void SetVector4(string name, ref XVector4 value);
	}

	/// <summary>
	/// The native engine itself, created from the registered DLL and driven by Fusion.Game.
	/// </summary>
	public interface IPlayer
	{
		void Initialize(string[] args, IGraphicsDevice device, IProxyFactory factory);
		void Update(double elapsed, double total);
		void Draw(double elapsed, double total);
		sbyte SafeToQuit();
		void Quit();
		void SetKeyDown(int key, sbyte down);
		void Activate();
		void Deactivate();
	}
}
