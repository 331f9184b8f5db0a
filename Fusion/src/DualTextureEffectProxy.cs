/*
 * Lets the player draw masked geometry through an XNA DualTextureEffect, while the base
 * EffectProxy applies passes and blend state. Textures go to the image or mask slot by id. Player
 * parameter names are translated through the shared paramNames map. World, View, Projection and
 * Alpha are set through typed properties, and other mapped names are set only if the effect
 * exposes them.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Fusion.Interop;

using Blend = Microsoft.Xna.Framework.Graphics.Blend;

namespace Fusion
{
	/// <summary>
	/// Effect for masked shaders; slot 0 holds the image and slot 1 holds the mask.
	/// </summary>
	public class DualTextureEffectProxy : EffectProxy, IEffect
	{
		
		protected const int 
			ImageTexture		= 0,
			MaskTexture			= 1;
		
		private DualTextureEffect Effect
		{
			get { return effect as DualTextureEffect; }
		}
				
		public DualTextureEffectProxy(GraphicsDeviceProxy deviceProxy, ShaderOptions flags, Blend source, Blend destination) : base(deviceProxy, flags, source, destination)
		{
			effect = new DualTextureEffect(deviceProxy.Device);

			// Until SetMatrix receives PROJTM, x and y in -1..1 map straight across the screen.
			Effect.Projection = Matrix.CreateOrthographicOffCenter(-1.00f, 1.00f, -1.00f, 1.00f, -10.000f, 10000.0f);

			Effect.DiffuseColor = new Vector3(1,1,1);
			Effect.Alpha = 1;
			// Vertex colours modulate the textures only when the MaterialColor flag was passed in.
			Effect.VertexColorEnabled = (flags & ShaderOptions.MaterialColor) != 0;
		}

		public void SetTexture(int texid, ITexture2D argTexture)
		{
			// Texture ids other than 0 and 1 are ignored.
			if (texid==DualTextureEffectProxy.ImageTexture)
				Effect.Texture = (argTexture as Texture2DProxy).Texture;
			else if (texid==DualTextureEffectProxy.MaskTexture)
				Effect.Texture2 = (argTexture as Texture2DProxy).Texture;
		}
		
		public void SetFloat(string name, float value)
		{
			if (paramNames.ContainsKey(name))
			{
				name = paramNames[name];
				// Same name handling as BasicEffectProxy; the typed property is needed for the
				// built-in effect to pick up the value.
				if (name == "Alpha")
					Effect.Alpha = value;
				else if (effect.Parameters[name] != null)
					Effect.Parameters[name].SetValue(value);
			}
		}
		
		public void SetMatrix(string name, ref Matrix44 value)
		{
			// A name with no entry in paramNames, such as "FOO", is dropped without any error.
			if (paramNames.ContainsKey(name))
			{
				name = paramNames[name];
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
