/*
 * Static conversions from the interop math structs to XNA types, copying fields in order, plus
 * unpacking of a 16-bit 565 colour into a Color.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Fusion
{
	public class Convert
	{
		public static Microsoft.Xna.Framework.Matrix Apply( ref Fusion.Interop.Matrix44 m)
		{
			// Elements are copied position for position, with no transpose.
			return new Microsoft.Xna.Framework.Matrix(m.M11,m.M12,m.M13,m.M14,m.M21,m.M22,m.M23,m.M24,m.M31,m.M32,m.M33,m.M34,m.M41,m.M42,m.M43,m.M44);
		}
		public static Microsoft.Xna.Framework.Vector2 Apply( ref Fusion.Interop.XVector2 m)
		{
			return new Microsoft.Xna.Framework.Vector2(m.x0,m.x1);
		}
		public static Microsoft.Xna.Framework.Vector3 Apply( ref Fusion.Interop.XVector3 m)
		{
			return new Microsoft.Xna.Framework.Vector3(m.x0,m.x1,m.x2);
		}
		public static Microsoft.Xna.Framework.Vector4 Apply( ref Fusion.Interop.XVector4 m)
		{
			return new Microsoft.Xna.Framework.Vector4(m.x0,m.x1,m.x2,m.x3);
		}
		
		public static Color fromRgb565(ushort rgb565)
		{
			const int r565Mask = 0xF800;
			const int g565Mask = 0x07E0;
			const int b565Mask = 0x001F;
					               
			// Each field is divided by its own maximum to give 0 to 1. For example, 0x001F gives
			// Color(1,0,0), 0x07E0 gives (0,1,0) and 0xF800 gives (0,0,1).
			float x = (rgb565&b565Mask) / (float)(b565Mask);
			float y = ((rgb565&g565Mask)>>5) / (float)(g565Mask>>5);
			float z = ((rgb565&r565Mask)>>11) / (float)(r565Mask>>11);
			
			return new Color(x, y, z);
		}
		
	}
}
