using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Fusion.Interop;

using Blend = Microsoft.Xna.Framework.Graphics.Blend;

namespace Fusion
{
	/// <summary>
	/// Base for the effect proxies; holds the blend factors and cull setting that each pass puts on
	/// the device.
	/// </summary>
	public abstract class EffectProxy
	{
		private GraphicsDeviceProxy deviceProxy;
		protected Effect effect;
		private Blend source, destination;
		private ShaderOptions options;
		private bool doubleSided;
		
		/// <summary>
		/// Maps the player's parameter names to XNA effect names; names not listed are silently
		/// ignored by every setter.
		/// </summary>
		protected static Dictionary<string, string> paramNames =
			new Dictionary<string, string>()
			{
				{ "ALPHA_FACTOR", "Alpha"		},
				{ "WORLDTM",	  "World"		},
				{ "VIEWTM",		  "View"		},
				{ "PROJTM",		  "Projection"	}
			};
		
		public EffectProxy(GraphicsDeviceProxy deviceProxy, ShaderOptions flags, Blend source, Blend destination)
		{
			this.deviceProxy = deviceProxy;
			this.options = flags;
			this.source = source;
			this.destination = destination;
			doubleSided = ((flags&ShaderOptions.Doublesided)==ShaderOptions.Doublesided);
		}

		protected void LogNullParam(string name)
		{
		}
		
		/// BEGIN IEFFECT INTERFACE IMPLEMENTATION
		public void BeginPass( int index )
		{
			// Applying the pass first and the proxy state after means the flush below sets the
			// final blend state, and the player's cull state, for the draw.
			effect.CurrentTechnique.Passes[index].Apply();
			deviceProxy.GetBlendState().AlphaSourceBlend = source;
			deviceProxy.GetBlendState().AlphaDestinationBlend = destination;
			deviceProxy.GetBlendState().ColorSourceBlend = source;
			deviceProxy.GetBlendState().ColorDestinationBlend = destination;
			deviceProxy.FlushState();
			// A double-sided effect turns culling off for its own pass only; the player's cull
			// mode stays in the proxy, so the next single-sided pass flushes it again.
			if (doubleSided)
				deviceProxy.Device.RasterizerState = RasterizerState.CullNone;
		}
		public int PassCount
		{
			get
			{
				return effect.CurrentTechnique.Passes.Count;
			}
		}
		
		public void SetBool( string name, sbyte value )
		{
			// Both checks are needed: the name must be mapped and the built-in effect must expose
			// that parameter, or the value is dropped.
			if (paramNames.ContainsKey(name) && effect.Parameters[paramNames[name]] != null)
				effect.Parameters[paramNames[name]].SetValue(value != 0);
		}

		public void SetInt( string name, int value )
		{
			if (paramNames.ContainsKey(name) && effect.Parameters[paramNames[name]] != null)
			effect.Parameters[paramNames[name]].SetValue(value);
		}

		public void SetVector2( string name, ref XVector2 value )
		{
			if (paramNames.ContainsKey(name) && effect.Parameters[paramNames[name]] != null)
				effect.Parameters[paramNames[name]].SetValue(Fusion.Convert.Apply(ref value));
		}

		public void SetVector3( string name, ref XVector3 value )
		{
			if (paramNames.ContainsKey(name) && effect.Parameters[paramNames[name]] != null)
				effect.Parameters[paramNames[name]].SetValue(Fusion.Convert.Apply(ref value));
		}

		public void SetVector4( string name, ref XVector4 value )
		{
			if (paramNames.ContainsKey(name) && effect.Parameters[paramNames[name]] != null)
				effect.Parameters[paramNames[name]].SetValue(Fusion.Convert.Apply(ref value));
		}

	}
}
