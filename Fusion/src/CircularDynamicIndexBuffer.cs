/*
 * Streams 16-bit indices into a fixed-size dynamic index buffer used as a ring. Each SetData
 * appends after the previous batch with NoOverwrite, so earlier batches still in use stay intact.
 * When a batch will not fit, it wraps to the start with Discard. StartIndex and Count then
 * describe only the newest batch.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Fusion
{
	public class CircularDynamicIndexBuffer
	{
		private DynamicIndexBuffer inner;
		private int position;
		private int startIndex;
		private int capacity;

		public static int DiscardCounter { get; set; }

		public int StartIndex
		{
			get { return startIndex; }
		}

		public int Count
		{
			get { return position-startIndex; }
		}
		
		public DynamicIndexBuffer Inner
		{
			get { return inner; }
		}
		
		public CircularDynamicIndexBuffer(GraphicsDevice device, int capacity)
		{
			position = 0;
			startIndex = 0;
			this.capacity = capacity;
			inner = new DynamicIndexBuffer(device, IndexElementSize.SixteenBits, capacity, BufferUsage.WriteOnly);
		}
		
		public void SetData<T>(T[] data, int count) where T : struct
		{
			SetDataOptions options = SetDataOptions.NoOverwrite;
			// For example, with capacity 100, position 90 and count 20, the write wraps to 0,
			// StartIndex becomes 0 and position becomes 20.
			if (position + count > capacity)
			{
				options = SetDataOptions.Discard;
				position = 0;
				DiscardCounter++;
			}

			// The byte offset is the position times two, the size of one 16-bit index.
			inner.SetData<T>(position*sizeof(short), data, 0, count, options);
			startIndex = position;
			position += count; 
		}
	}
}
