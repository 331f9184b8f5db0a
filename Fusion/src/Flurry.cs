/*
 * Implements IFlurry with an empty class, as the interface declares no members.
 */
using Fusion.Interop;

namespace Fusion
{
	public class Flurry : IFlurry
	{
	}
}
