using System;
using System.Runtime.InteropServices;

namespace Fusion.Renderer
{
	/// <summary>
	/// A typed array that the player writes through a pointer while it is locked.
	/// </summary>
	public interface IBuffer
	{
		IntPtr Pointer { get; }
		int Stride { get; }
		void Lock();
		void Unlock();
		void SetData(CircularDynamicVertexBuffer target);
	}
}

namespace Fusion
{
	/// <summary>
	/// Pins its array between Lock and Unlock so the pointer stays valid; locks nest.
	/// </summary>
	public class Buffer<T> : Fusion.Renderer.IBuffer where T : struct
	{
		private GCHandle handle;
		private int lockCount;

		public T[] Data { get; private set; }
		public int Length { get { return Data.Length; } }
		public int Stride { get { return Marshal.SizeOf<T>(); } }
		public bool IsLocked { get { return lockCount > 0; } }

		public IntPtr Pointer
		{
			get { return IsLocked ? handle.AddrOfPinnedObject() : IntPtr.Zero; }
		}

		public Buffer(int length)
		{
			Data = new T[length];
		}

		public void Lock()
		{
			if (lockCount++ == 0)
				handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
		}

		public void Unlock()
		{
			if (lockCount > 0 && --lockCount == 0)
				handle.Free();
		}

		public void SetData(CircularDynamicVertexBuffer target)
		{
			target.SetData(Data, Length);
		}
	}
}
