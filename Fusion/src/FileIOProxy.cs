/*
 * Gives native code a new BundleInputStream for each request. The caller owns each stream and
 * closes it.
 */
using Fusion.Interop;
using Microsoft.Xna.Framework;

namespace Fusion
{
	public class FileIOProxy : IFileIO
	{		
		public IBundleInputStream OpenBundleInputStream (string argFileName, ReadModeHint readHint)
		{
			return new BundleInputStream(argFileName,readHint);
		}
	}
}
