/*
 * Short-component vectors laid out sequentially, used as vertex element types.
 */
using System.Runtime.InteropServices;

namespace Fusion
{
	[StructLayout(LayoutKind.Sequential)]
	public struct VectorS2
	{
		public short x;
		public short y;

	}

	[StructLayout(LayoutKind.Sequential)]
	public struct VectorS3
	{
		public short x;
		public short y;
		public short z;

	}
	
}
