/*
 * Implements IDeviceInfo with an empty class, as the interface declares no members.
 */
using Fusion.Interop;

namespace Fusion
{
	public class DeviceInfo : IDeviceInfo
	{
	}
}
