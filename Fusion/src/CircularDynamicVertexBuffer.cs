/*
 * Applies the same ring scheme to vertices. Batches append with NoOverwrite and wrap to the start
 * with Discard. Positions counted in vertices become byte offsets through the declaration's
 * stride.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Fusion
{
	public class CircularDynamicVertexBuffer
	{
		private DynamicVertexBuffer inner;
		private int position;
		private int startIndex;
		private int capacity;
		private VertexDeclaration vertexDeclaration;

		public static int DiscardCounter { get; set; }

		public int StartIndex
		{
			get { return startIndex; }
		}

		public int Count
		{
			get { return position-startIndex; }
		}
		
		public DynamicVertexBuffer Inner
		{
			get { return inner; }
		}
		
		public VertexBufferBinding Binding
		{
			// The binding starts at StartIndex, so index values in a draw count from 0 within the
			// newest batch.
			get { return new VertexBufferBinding(inner, startIndex); }
		}
		
		public CircularDynamicVertexBuffer(GraphicsDevice device, int capacity, VertexDeclaration vd)
		{
			position = 0;
			startIndex = 0;
			this.capacity = capacity;
			vertexDeclaration = vd;
			inner = new DynamicVertexBuffer(device, vd, capacity, BufferUsage.WriteOnly);
		}
		
		public void SetData<T>(T[] data, int count) where T : struct
		{
			SetDataOptions options = SetDataOptions.NoOverwrite;
			// DiscardCounter is static, so it counts wraps across all vertex rings together,
			// separately from the index-ring counter.
			if (position + count > capacity)
			{
				options = SetDataOptions.Discard;
				position = 0;
				DiscardCounter++;
			}

			// For example, with a 24-byte stride and position 10, the batch is written at byte
			// 240.
			inner.SetData<T>(position*vertexDeclaration.VertexStride, data, 0, count, vertexDeclaration.VertexStride, options);
			startIndex = position;
			position += count; 
		}
	}
}
