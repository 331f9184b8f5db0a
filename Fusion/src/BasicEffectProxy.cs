/*
 * Wraps a BasicEffect behind the IEffect interface. The constructor builds the effect on the
 * proxy's device and sets lighting, texturing and vertex colour from the option flags. The setters
 * map interop parameter names through the base class's name table and write them either to the
 * effect's typed properties or to its parameter collection.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Fusion.Interop;

using Blend = Microsoft.Xna.Framework.Graphics.Blend;

namespace Fusion
{
	public class BasicEffectProxy : EffectProxy, IEffect
	{
		private BasicEffect Effect
		{
			get { return effect as BasicEffect; }
		}
		
		public BasicEffectProxy(GraphicsDeviceProxy deviceProxy, ShaderOptions flags, Blend source, Blend destination) : base(deviceProxy, flags, source, destination)
		{
			effect = new BasicEffect(deviceProxy.Device);

			Effect.SpecularPower = 5; 
			Effect.AmbientLightColor = new Vector3(0.10f, 0.10f, 0.10f);  
			Effect.LightingEnabled = (flags & ShaderOptions.Lighting) != 0;
			Effect.TextureEnabled = (flags & ShaderOptions.Texture) != 0;
			// The default projection passes x and y from -1 to 1 straight to the screen and keeps
			// depths from -10 to 10000. A SetMatrix call with "PROJTM" replaces it.
			Effect.Projection = Matrix.CreateOrthographicOffCenter(-1.00f, 1.00f, -1.00f, 1.00f, -10.000f, 10000.0f);

			Effect.DiffuseColor = new Vector3(1, 1, 1);
			Effect.Alpha = 1;
			Effect.VertexColorEnabled = (flags & ShaderOptions.MaterialColor) != 0;
		}

		public void SetTexture(int texid, ITexture2D argTexture)
		{
			Effect.Texture = (argTexture as Texture2DProxy).Texture;
		}
		
		public void SetFloat(string name, float value)
		{
			if (paramNames.ContainsKey(name))
			{
				name = paramNames[name];
				// Names missing from the table are ignored. A mapped name that is neither "Alpha"
				// nor a parameter of the effect is dropped without error. For example,
				// "ALPHA_FACTOR" maps to "Alpha" and sets Effect.Alpha.
				if (name == "Alpha")
					Effect.Alpha = value;
				else if (effect.Parameters[name] != null)
					Effect.Parameters[name].SetValue(value);
			}
		}
		
		public void SetMatrix(string name, ref Matrix44 value)
		{
			if (paramNames.ContainsKey(name))
			{
				name = paramNames[name];
				// World, View and Projection go to BasicEffect's own matrix properties after the
				// Matrix44 is converted element by element. For example, "WORLDTM" maps to "World"
				// and sets Effect.World.
				if (name == "World")
					Effect.World = Fusion.Convert.Apply(ref value);
				else if (name == "View")
					Effect.View = Fusion.Convert.Apply(ref value);
				else if (name == "Projection")
					Effect.Projection = Fusion.Convert.Apply(ref value);
				else if (effect.Parameters[name] != null)
					Effect.Parameters[name].SetValue(Fusion.Convert.Apply(ref value));
			}
		}
	}
}
