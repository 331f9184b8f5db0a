/*
 * Reads a title-container file on behalf of native code. The constructor opens the stream and
 * sizes a staging buffer from the read-mode hint. Read copies data in buffer-sized chunks into the
 * caller's native memory, and Seek and Skip move the position. Close releases the stream and
 * buffer, and Read, Seek, Skip or Available then throw on the null stream.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Xna.Framework;
using System.Runtime.InteropServices;

using Fusion.Interop;

namespace Fusion
{
	public class BundleInputStream : Fusion.Interop.IBundleInputStream, IDisposable
	{
		private Stream stream;
		private string filename;
		private int lastread;
		private byte[] buffer;
		private ReadModeHint readModeHint;
		
		private readonly int streamBufferSize = 2048;
		private readonly int bulkBufferSize = 12288;
		
		public BundleInputStream(string filename, ReadModeHint readModeHint)
		{
			this.filename = filename;
			this.readModeHint = readModeHint;
			lastread = 0;
			
			stream = TitleContainer.OpenStream(filename);
					
			buffer = null;
			// Audio reads use the 2048-byte buffer and every other hint uses the 12288-byte one.
			// The size only bounds each chunk that Read copies, not how much one call can return.
			if (readModeHint == ReadModeHint.Audio)
				buffer = new byte[streamBufferSize];
			else
				buffer = new byte[bulkBufferSize];
		}

		private int Avail
		{
			get { return Available(); }
		}
		
		public int Available()
		{
			// A position past the end, which Seek can produce, reports 0 rather than a negative
			// count.
			if (stream.Position > stream.Length)
				return 0;
			return (int)(stream.Length - stream.Position);
		}
		
		public void Close() {
			if (stream != null)
				stream.Dispose();
			buffer = null;
			stream = null;
		}
				
		public void Dispose()
		{
			Close();
		}
		
		private string CurrentData
		{
			// Decodes the start of the staging buffer as UTF-8, up to the count recorded by the
			// last Read.
			get { return System.Text.Encoding.UTF8.GetString(buffer, 0, lastread); }
		}
		
		
		public int Read(IntPtr data, int requested)
		{
			int bytesRead = 0;
			while (bytesRead < requested)
			{
				// Read only as many bytes as the buffer and the remaining data allows
				int read = stream.Read(buffer, 0, Math.Min(buffer.Length, requested - bytesRead)); // The stream might read less than requested
				if (read == 0)
					break; // End of stream
				// Offsets the native pointer at its full width; each chunk goes just after the
				// previous one.
				Marshal.Copy(buffer, 0, IntPtr.Add(data, bytesRead), read);
				bytesRead += read;
			}
			// Holds the total for the whole call. For example, 5000 bytes read with the 2048-byte
			// buffer arrive as chunks of 2048, 2048 and 904.
			lastread = bytesRead;
			return bytesRead;
		}
		
		/// <summary>
		/// Returns 1 when the new position equals the target implied by the origin, and 0
		/// otherwise. For example, SeekCur with offset 10 from position 100 succeeds only if the
		/// stream lands at 110. An unrecognised mode seeks from the start.
		/// </summary>
		public sbyte Seek(int offset, XSeekMode seekMode)
		{
			System.IO.SeekOrigin origin = System.IO.SeekOrigin.Begin; 
			switch (seekMode)
			{
				case XSeekMode.SeekCur:
					origin = System.IO.SeekOrigin.Current;
					break;
				case XSeekMode.SeekEnd:
					origin = System.IO.SeekOrigin.End;
					break;
				case XSeekMode.SeekSet:
					origin = System.IO.SeekOrigin.Begin;
					break;
			}		
			
			long beforeSeek = stream.Position;
			long pos = stream.Seek(offset, origin); //We should always get our new position
			bool success = false;
			switch (origin)
			{
				case System.IO.SeekOrigin.Begin:
					success = (pos == offset);
					break;
				case System.IO.SeekOrigin.Current:
					success = pos == beforeSeek+offset;
					break;
				case System.IO.SeekOrigin.End:
					success = pos == (stream.Length+offset);
					break;
			}
			
			return success ? (sbyte)1 : (sbyte)0;
		}
		
		/// <summary>
		/// Returns the distance actually moved, which is negative for a negative count.
		/// </summary>
		public int Skip(int count)
		{
			long startPos = stream.Position;
			long endPos = stream.Seek(count, SeekOrigin.Current);
			return (int)(endPos - startPos);
		}
	}
}
