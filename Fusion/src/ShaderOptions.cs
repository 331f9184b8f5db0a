/*
 * Bit flags combined with OR; each option uses one distinct bit.
 */
using System;

namespace Fusion
{
	[Flags]
	public enum ShaderOptions
	{
		Doublesided = 1,
		Lighting = 2,
		MaterialColor = 4,
		NoDepth = 8,
		Texture = 16,
		Masked = 32
	}
}
