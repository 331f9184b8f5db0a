/*
 * Implements ILauncher; both the interface and this class are empty.
 */
using Fusion.Interop;

namespace Fusion
{
	public class LauncherProxy : ILauncher
	{
	}
}
