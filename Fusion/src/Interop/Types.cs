/*
 * Defines the enums and plain structs that cross between the player and the host. The structs use
 * sequential layout, so their fields sit in declared order as the player reads them.
 * XnaSurfaceFormat and Blend each wrap an int holding an XNA enum value and convert implicitly
 * both ways, so callers can pass XNA's SurfaceFormat or Blend wherever these types are expected.
 */
using System;
using System.Runtime.InteropServices;

namespace Fusion.Interop
{
	/// <summary>
	/// A fan has no XNA primitive type, so the device refuses it.
	/// </summary>
	public enum PrimType
	{
		LineList,
		LineStrip,
		TriangleList,
		TriangleStrip,
		TriangleFan
	}

	public enum VertexDataType
	{
		DT_POSITION,
		DT_POSITIONT,
		DT_NORMAL,
		DT_COLOR,
		DT_SPECULAR,
		DT_BLENDWEIGHT,
		DT_BLENDINDICES,
		DT_TANGENT,
		DT_TEXCOORD0,
		DT_TEXCOORD1,
		DT_TEXCOORD2,
		DT_TEXCOORD3,
		/// <summary>
		/// Not a stream: its value, 12, is the count of the members above it.
		/// </summary>
		DT_SIZE
	}

	public enum VertexDataFormat
	{
		DF_NONE,
		DF_FLOAT1,
		DF_FLOAT2,
		DF_FLOAT3,
		DF_FLOAT4,
		DF_SHORT1,
		DF_SHORT2,
		DF_SHORT3,
		DF_SHORT4,
		DF_HALF2,
		DF_HALF4,
		DF_COLOR,
		/// <summary>
		/// Likewise a count, 11, and not a format.
		/// </summary>
		DF_SIZE
	}

	[Flags]
	public enum ClearOptions
	{
		Target = 1,
		DepthBuffer = 2,
		Stencil = 4
	}

	public enum CullMode
	{
		None,
		CullClockwiseFace,
		CullCounterClockwiseFace
	}

	[Flags]
	public enum ShaderOptions
	{
		/// <summary>
		/// While a Doublesided effect draws, the device culls nothing; a later single-sided effect
		/// restores the player's cull mode.
		/// </summary>
		Doublesided = 1,
		Lighting = 2,
		MaterialColor = 4,
		NoDepth = 8,
		Texture = 16,
		Masked = 32
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XVector2
	{
		public float x0, x1;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XVector3
	{
		public float x0, x1, x2;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XVector4
	{
		public float x0, x1, x2, x3;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XRect
	{
		public int X, Y, Width, Height;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Matrix44
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		/// <summary>
		/// Row four carries translation: in the tests, M41 = 0.5 moves a shape right by 0.5.
		/// </summary>
		public float M41, M42, M43, M44;
	}

	/// <summary>
	/// XNA's SurfaceFormat as the player passes it; converts both ways.
	/// </summary>
	public struct XnaSurfaceFormat
	{
		public int Value;

		public static implicit operator Microsoft.Xna.Framework.Graphics.SurfaceFormat(XnaSurfaceFormat f)
		{
			return (Microsoft.Xna.Framework.Graphics.SurfaceFormat)f.Value;
		}

		public static implicit operator XnaSurfaceFormat(Microsoft.Xna.Framework.Graphics.SurfaceFormat f)
		{
			return new XnaSurfaceFormat { Value = (int)f };
		}
	}

	/// <summary>
	/// XNA's Blend as the player passes it; converts both ways.
	/// </summary>
	public struct Blend
	{
		public int Value;

		public static implicit operator Microsoft.Xna.Framework.Graphics.Blend(Blend b)
		{
			return (Microsoft.Xna.Framework.Graphics.Blend)b.Value;
		}

		public static implicit operator Blend(Microsoft.Xna.Framework.Graphics.Blend b)
		{
			return new Blend { Value = (int)b };
		}
	}
}
