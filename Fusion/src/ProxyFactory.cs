/*
 * Builds interop proxies on request: each supported interface's GuidAttribute value maps to a
 * factory, and CreateProxy converts the incoming interop GUID and runs the matching factory. Each
 * call makes a new object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Fusion.Interop;

namespace Fusion
{
	public class ProxyFactory : IProxyFactory
	{
		/// <summary>
		/// Reads the GuidAttribute declared on the interface type and parses its string value.
		/// </summary>
		private static Guid CreateGuid<T>()
		{
			var attrib = (GuidAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(GuidAttribute));
			return new Guid(attrib.Value);
		}

		private Dictionary<Guid, Func<Object>> factoryMap = new Dictionary<Guid, Func<Object>>();

		public ProxyFactory()
		{
			factoryMap[CreateGuid<IAudioDevice>()] = () => new AudioDevice();
			factoryMap[CreateGuid<IFileIO>()] = () => new FileIOProxy();
			factoryMap[CreateGuid<ILauncher>()] = () => new LauncherProxy();
			factoryMap[CreateGuid<ITextInput>()] = () => new TextInputProxy();
			factoryMap[CreateGuid<IDeviceInfo>()] = () => new DeviceInfo();
			factoryMap[CreateGuid<IMarketplace>()] = () => new MarketplaceImpl();
			factoryMap[CreateGuid<IFlurry>()] = () => new Flurry();
		}

		public object CreateProxy(GUID uuid)
		{
			Guid guid = ToGuid(uuid);

			if (!factoryMap.ContainsKey(guid))
			{
				throw new ArgumentException("Unrecognized interface GUID");
			}
			
			return factoryMap[guid]();
		}

		/// <summary>
		/// Data1 is cast to int and Data2 and Data3 to short, the widths the Guid constructor
		/// takes, with Data4 passed unchanged.
		/// </summary>
		private static Guid ToGuid(GUID uuid)
		{
			return new Guid((int)uuid.Data1, (short)uuid.Data2, (short)uuid.Data3, uuid.Data4);
		}
	}
}
