/*
 * Tests the service proxies the Fusion host hands out: a factory that maps interface GUIDs to new
 * proxy objects, bundle files streamed into unmanaged memory, the marketplace trial flag and a
 * console-backed text keyboard. Tests that change process-wide state, Guide.IsTrialMode and
 * Console.In, put it back in a finally block.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Fusion;
using Fusion.Interop;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

public class ServiceTests
{
	/// <summary>
	/// Splits the 16 bytes of Guid.ToByteArray into the interop layout: a 4-byte and two 2-byte
	/// fields read with BitConverter, then the last 8 bytes as Data4.
	/// </summary>
	static GUID ToGUID(Guid guid)
	{
		byte[] b = guid.ToByteArray();
		return new GUID { Data1 = BitConverter.ToUInt32(b, 0), Data2 = BitConverter.ToUInt16(b, 4), Data3 = BitConverter.ToUInt16(b, 6), Data4 = b[8..] };
	}

	/// <summary>
	/// Uses the GUID declared on the interface type.
	/// </summary>
	static GUID GuidOf<T>() { return ToGUID(typeof(T).GUID); }

	[Fact]
	public void FactoryMakesANewServiceForEachRegisteredGuid()
	{
		var factory = new ProxyFactory();
		// Ensures the lookup meets a Data1 above int.MaxValue, which would turn negative if
		// handled as a signed int.
		Assert.True(GuidOf<IFileIO>().Data1 > int.MaxValue);
		Assert.IsType<FileIOProxy>(factory.CreateProxy(GuidOf<IFileIO>()));
		Assert.IsType<TextInputProxy>(factory.CreateProxy(GuidOf<ITextInput>()));
		Assert.IsType<MarketplaceImpl>(factory.CreateProxy(GuidOf<IMarketplace>()));
		Assert.IsType<AudioDevice>(factory.CreateProxy(GuidOf<IAudioDevice>()));
		Assert.IsType<LauncherProxy>(factory.CreateProxy(GuidOf<ILauncher>()));
		Assert.IsType<DeviceInfo>(factory.CreateProxy(GuidOf<IDeviceInfo>()));
		Assert.IsType<Flurry>(factory.CreateProxy(GuidOf<IFlurry>()));
		// Two requests for one GUID give two distinct objects.
		Assert.NotSame(factory.CreateProxy(GuidOf<IFileIO>()), factory.CreateProxy(GuidOf<IFileIO>()));
		// A fresh random GUID matches no registration.
		Assert.Throws<ArgumentException>(() => factory.CreateProxy(ToGUID(Guid.NewGuid())));
	}

	[Fact]
	public void BundledFileIsReadInChunksAndSought()
	{
		byte[] content = new byte[30000];
		// The fixed seed gives the same content on every run.
		new Random(1).NextBytes(content);
		// Written next to the test assembly, where the bundle name alone must find it.
		File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "bundle.bin"), content);
		IBundleInputStream stream = new FileIOProxy().OpenBundleInputStream("bundle.bin", ReadModeHint.Bulk);
		IntPtr memory = Marshal.AllocHGlobal(content.Length);
		try
		{
			Assert.Equal(content.Length, stream.Available());
			// Asking for 10 bytes more than remain returns only the 30000 available, and the
			// buffer holds exactly 30000.
			Assert.Equal(content.Length, stream.Read(memory, content.Length + 10));
			byte[] copy = new byte[content.Length];
			Marshal.Copy(memory, copy, 0, copy.Length);
			Assert.Equal(content, copy);
			Assert.Equal(0, stream.Available());

			// Seek returns 1 on success; 100 from the start then 50 forward puts the position at
			// 150, leaving 29850.
			Assert.Equal(1, stream.Seek(100, XSeekMode.SeekSet));
			Assert.Equal(1, stream.Seek(50, XSeekMode.SeekCur));
			Assert.Equal(content.Length - 150, stream.Available());
			// Skipping 20 moves to 170, so the next read starts with content[170].
			Assert.Equal(20, stream.Skip(20));
			Assert.Equal(4, stream.Read(memory, 4));
			Assert.Equal(content[170], Marshal.ReadByte(memory));
			Assert.Equal(1, stream.Seek(-10, XSeekMode.SeekEnd));
			Assert.Equal(10, stream.Available());
			// Seeking 5 past the end still returns 1, but Available gives 0 rather than a negative
			// count, and a read returns 0.
			Assert.Equal(1, stream.Seek(content.Length + 5, XSeekMode.SeekSet));
			Assert.Equal(0, stream.Available());
			Assert.Equal(0, stream.Read(memory, 4));
		}
		finally
		{
			stream.Close();
			Marshal.FreeHGlobal(memory);
		}
		Assert.ThrowsAny<Exception>(() => new FileIOProxy().OpenBundleInputStream("missing.bin", ReadModeHint.Audio));
	}

	[Fact]
	public void StoreKeepsTheTrialAnswerUntilShown()
	{
		try
		{
			var store = new MarketplaceImpl();
			Assert.Equal(1, store.isTrial());
			Guide.IsTrialMode = false;
			// The answer stays 1 after the flag turns false, until showMarketplace is called.
			Assert.Equal(1, store.isTrial());
			store.showMarketplace();
			Assert.Equal(0, store.isTrial());
		}
		finally
		{
			// Restores trial mode for the tests that follow.
			Guide.IsTrialMode = true;
		}
	}

	/// <summary>
	/// Standard input that gives each line only when the test lets it through.
	/// </summary>
	class GatedInput : TextReader
	{
		/// <summary>
		/// Starts at 0, so every ReadLine blocks until the test releases one permit.
		/// </summary>
		public readonly SemaphoreSlim Gate = new SemaphoreSlim(0);
		public string[] Lines;
		int next;

		public override string ReadLine()
		{
			Gate.Wait();
			// Gives null once Lines is used up, like a reader at end of input.
			return next < Lines.Length ? Lines[next++] : null;
		}
	}

	static void WaitClosed(ITextInput keyboard)
	{
		// Waits up to 5000 ms, then asserts, so a stuck read fails instead of hanging.
		SpinWait.SpinUntil(() => keyboard.IsKeyboardEnabled() == 0, 5000);
		Assert.Equal(0, keyboard.IsKeyboardEnabled());
	}

	[Fact]
	public void KeyboardGivesTheDefaultUntilNonBlankInput()
	{
		var input = new GatedInput { Lines = new[] { "Blu", "" } };
		TextReader original = Console.In;
		// EnableKeyboard returns while ReadLine is still blocked, so the line is read off the test
		// thread.
		Console.SetIn(input);
		try
		{
			ITextInput keyboard = new TextInputProxy();
			keyboard.EnableKeyboard(1, "Name", "Your name", "Player");
			Assert.Equal(1, keyboard.IsKeyboardEnabled());
			// Until a line arrives, GetText gives the default.
			Assert.Equal("Player", keyboard.GetText());
			input.Gate.Release();
			WaitClosed(keyboard);
			Assert.Equal("Blu", keyboard.GetText());

			keyboard.EnableKeyboard(1, "Name", "Your name", "Player");
			// This release yields "", and a blank line leaves the default as the text.
			input.Gate.Release();
			WaitClosed(keyboard);
			Assert.Equal("Player", keyboard.GetText());

			keyboard.EnableKeyboard(1, "Name", "Your name", "Jewel");
			// Lines is used up, so this read gets null; the second EnableKeyboard follows with no
			// wait, and the keyboard is expected closed straight after with "Jewel" as the text.
			input.Gate.Release();
			keyboard.EnableKeyboard(1, "Name", "Your name", "Jewel");
			Assert.Equal(0, keyboard.IsKeyboardEnabled());
			Assert.Equal("Jewel", keyboard.GetText());
		}
		finally
		{
			Console.SetIn(original);
		}
	}
}
