/*
 * Declares the services the player asks for through IProxyFactory, each identified by the Guid
 * attribute on its interface, and the stream it reads bundled files through. Several of these
 * interfaces have no members, and sbyte results mean true when nonzero.
 */
using System;
using System.Runtime.InteropServices;

namespace Fusion.Interop
{
	/// <summary>
	/// The player's interface id, laid out as the native GUID.
	/// </summary>
	public struct GUID
	{
		public uint Data1;
		public ushort Data2;
		public ushort Data3;
		/// <summary>
		/// Holds the eight bytes that follow Data3, as Guid.ToByteArray gives them from index 8.
		/// </summary>
		public byte[] Data4;
	}

	public interface IProxyFactory
	{
		/// <summary>
		/// Returns an object that the caller casts to the interface that uuid names.
		/// </summary>
		object CreateProxy(GUID uuid);
	}

	[Guid("e4c7edee-2015-49a4-a305-6188d1378c08")]
	public interface IAudioDevice
	{
	}

	[Guid("a8d29684-7ab8-425e-88af-5df490b0acd7")]
	public interface IFileIO
	{
		IBundleInputStream OpenBundleInputStream(string argFileName, ReadModeHint readHint);
	}

	[Guid("490446f2-86c0-4b6f-811a-80a8423db89f")]
	public interface ILauncher
	{
	}

	[Guid("997d48b2-a28b-45fc-b02e-be7914ac3ae6")]
	public interface ITextInput
	{
		void EnableKeyboard(sbyte enable, string title, string description, string defaultText);
		string GetText();
		sbyte IsKeyboardEnabled();
	}

	[Guid("13d68be3-7ecc-4cc7-829c-1057836944b5")]
	public interface IDeviceInfo
	{
	}

	[Guid("e588d106-fb20-4c50-bf0e-dec4f1db8d32")]
	public interface IMarketplace
	{
		sbyte isTrial();
		void showMarketplace();
	}

	[Guid("80eea08f-ddd7-4fec-988f-9650774492ab")]
	public interface IFlurry
	{
	}

	public enum ReadModeHint
	{
		Bulk,
		Audio
	}

	public enum XSeekMode
	{
		SeekSet,
		SeekCur,
		SeekEnd
	}

	public interface IBundleInputStream
	{
		int Available();
		void Close();
		int Read(IntPtr data, int requested);
		sbyte Seek(int offset, XSeekMode seekMode);
		int Skip(int count);
	}
}
