/*
 * Collects a primitive's per-vertex data and its 16-bit indices in separate in-memory buffers, one
 * per vertex data type the format uses, and draws them through XNA. Callers lock the primitive,
 * fill the buffers through the pointers handed out by GetVertexPtr and GetIndexPtr, unlock it, and
 * call Render. Render pushes each data type into a circular dynamic vertex buffer that is static
 * and shared by every Primitive, binds them all as separate streams, and issues an indexed or
 * non-indexed draw. One static circular index buffer likewise serves every indexed primitive.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Fusion.Interop;
using Fusion.Renderer;
using Fusion;

namespace Fusion
{
	public class Primitive : IPrimitive, IDisposable
	{
		const int VertexBufferSizeFactor = 1;
		GraphicsDeviceProxy device;
		Buffer<short> indexData;
		VertexBufferBinding[] bufferBindings;
		/// <summary>
		/// One shared vertex buffer per data type. Each holds 8192 entries and is created once,
		/// with the declaration built by the first primitive that uses that type.
		/// </summary>
		static Dictionary<VertexDataType, CircularDynamicVertexBuffer> vertexBuffers = new Dictionary<VertexDataType, CircularDynamicVertexBuffer>();
		/// <summary>
		/// Created by the first primitive constructed with a nonzero index count, and then shared
		/// by all later ones.
		/// </summary>
		static CircularDynamicIndexBuffer indexBuffer;
		IBuffer[] vertexData;

		int indices;
		int vertices;
		/// <summary>
		/// Lock counters rather than flags: each Lock adds one and each Unlock takes one away, and
		/// data counts as locked while the count is above zero.
		/// </summary>
		int vertexLocked = 0;
		int indexLocked = 0;

		IVertexFormat format;
		PrimitiveType primitiveType;

		private int IndexCapacity { get { return indices; } }
		private int VertexCapacity { get { return vertices; } }

		struct VertexUsage
		{
			public VertexElementUsage usage;
			public int index;

			public VertexUsage(VertexElementUsage usage, int index)
			{
				this.usage = usage;
				this.index = index;
			}
		}

		/// <summary>
		/// Maps a vertex data type to an XNA usage and usage index; for example DT_POSITIONT
		/// becomes Position with index 1, so it does not clash with DT_POSITION at index 0.
		/// </summary>
		private static VertexUsage Convert(VertexDataType dt)
		{
			switch (dt)
			{
				case VertexDataType.DT_BLENDINDICES: return new VertexUsage(VertexElementUsage.BlendIndices, 0);
				case VertexDataType.DT_BLENDWEIGHT: return new VertexUsage(VertexElementUsage.BlendWeight, 0);
				case VertexDataType.DT_COLOR: return new VertexUsage(VertexElementUsage.Color, 0);
				case VertexDataType.DT_NORMAL: return new VertexUsage(VertexElementUsage.Normal, 0);
				case VertexDataType.DT_POSITION: return new VertexUsage(VertexElementUsage.Position, 0);
				case VertexDataType.DT_POSITIONT: return new VertexUsage(VertexElementUsage.Position, 1);
				case VertexDataType.DT_SIZE: throw new ArgumentOutOfRangeException("Attempt to convert DT_SIZE");
				case VertexDataType.DT_SPECULAR: throw new ArgumentOutOfRangeException("DT_SPECULAR not supported on XNA.");
				case VertexDataType.DT_TANGENT: return new VertexUsage(VertexElementUsage.Tangent, 0);
				case VertexDataType.DT_TEXCOORD0: return new VertexUsage(VertexElementUsage.TextureCoordinate, 0);
				case VertexDataType.DT_TEXCOORD1: return new VertexUsage(VertexElementUsage.TextureCoordinate, 1);
				case VertexDataType.DT_TEXCOORD2: return new VertexUsage(VertexElementUsage.TextureCoordinate, 2);
				case VertexDataType.DT_TEXCOORD3: return new VertexUsage(VertexElementUsage.TextureCoordinate, 3);
				default: throw new ArgumentOutOfRangeException("Unknown VertexDataType");
			}
		}

		/// <summary>
		/// Maps a vertex data format to the XNA element format; any format without a case here, and
		/// DF_NONE or DF_SIZE, throws.
		/// </summary>
		private static VertexElementFormat Convert(VertexDataFormat df)
		{
			switch (df)
			{
				case VertexDataFormat.DF_NONE: throw new ArgumentOutOfRangeException("Attempt to convert DF_NONE");
				case VertexDataFormat.DF_SIZE: throw new ArgumentOutOfRangeException("Attempt to convert DF_SIZE");
				case VertexDataFormat.DF_FLOAT1: return VertexElementFormat.Single;
				case VertexDataFormat.DF_SHORT2: return VertexElementFormat.Short2;
				case VertexDataFormat.DF_HALF2: return VertexElementFormat.HalfVector2;
				case VertexDataFormat.DF_FLOAT2: return VertexElementFormat.Vector2;
				case VertexDataFormat.DF_FLOAT3: return VertexElementFormat.Vector3;
				case VertexDataFormat.DF_SHORT4: return VertexElementFormat.Short4;
				case VertexDataFormat.DF_HALF4: return VertexElementFormat.HalfVector4;
				case VertexDataFormat.DF_FLOAT4: return VertexElementFormat.Vector4;
				case VertexDataFormat.DF_COLOR: return VertexElementFormat.Byte4;
				default: throw new ArgumentOutOfRangeException(df + " not supported on XNA");
			}
		}
		
		/// <summary>
		/// Each data type gets its own single-element declaration at offset 0, so every type
		/// becomes its own vertex stream rather than part of an interleaved vertex.
		/// </summary>
		private void AddData<T>(VertexDataType dt, VertexDataFormat df)
			where T : struct
		{
			VertexUsage vu = Convert(dt);
			VertexDeclaration vd = new VertexDeclaration(new VertexElement[]
			{
				new VertexElement(0, Convert(df), vu.usage, vu.index),
			});

			if (!vertexBuffers.ContainsKey(dt))
			{
				vertexBuffers[dt] = new CircularDynamicVertexBuffer(device.Device, 8192, vd);
			}

			// The in-memory buffer is indexed by the data type's numeric value and sized to this
			// primitive's vertex count.
			vertexData[(int)dt] = new Buffer<T>(this.vertices);
		}

		public static string FormatToString(IVertexFormat format)
		{
			var sb = new System.Text.StringBuilder();
			sb.Append("[");

			for (VertexDataType dataType = 0; dataType != VertexDataType.DT_SIZE; dataType++)
			{
				VertexDataFormat dataFormat = format.GetDataFormat(dataType);
				if (dataFormat != VertexDataFormat.DF_NONE)
				{
					// A separator goes before every format but the first one appended.
					if (sb.Length > 1) sb.Append(", ");
					sb.Append(dataFormat);
				}
			}
			sb.Append("]");
			return sb.ToString();
		}

		/// <summary>
		/// The constructor sizes the index and per-type vertex buffers from the counts and the
		/// format; a zero index count makes the primitive non-indexed.
		/// </summary>
		public Primitive(GraphicsDeviceProxy device, PrimitiveType primitiveType, IVertexFormat format, int vertices, int indices)
		{
			this.device = device;
			this.format = format;
			
			this.indices = indices;
			this.vertices = vertices;

			vertexLocked = 0;
			indexLocked = 0;
			
			this.primitiveType = primitiveType;

			if (indices != 0)
			{
				indexData = new Buffer<short>(indices);
				if (indexBuffer == null)
				{
					indexBuffer = new CircularDynamicIndexBuffer(device.Device, 8192);
				}
			}
			else indexData = null;

			// One slot per data type; slots the format does not use stay null, and later loops
			// skip them.
			vertexData = new IBuffer[(int)VertexDataType.DT_SIZE];

			// Each data format picks the element type for that data type's buffer, so DF_FLOAT3
			// stores Vector3 and DF_SHORT2 stores VectorS2; an unlisted format throws.
			for (VertexDataType dt = VertexDataType.DT_POSITION; dt != VertexDataType.DT_SIZE; dt++)
			{
				VertexDataFormat df = format.GetDataFormat(dt);
				switch (df)
				{
					case VertexDataFormat.DF_NONE:
						break;
					
					case VertexDataFormat.DF_FLOAT1:
						AddData<float>(dt, df);
						break;
					
					case VertexDataFormat.DF_FLOAT2:
						AddData<Vector2>(dt, df);
						break;
					
					case VertexDataFormat.DF_FLOAT3:
						AddData<Vector3>(dt, df);
						break;

					case VertexDataFormat.DF_FLOAT4:
						AddData<Vector4>(dt, df);
						break;
					
					case VertexDataFormat.DF_SHORT1:
						AddData<short>(dt, df);
						break;

					case VertexDataFormat.DF_SHORT2:
						AddData<VectorS2>(dt, df);
						break;

					case VertexDataFormat.DF_SHORT3:
						AddData<VectorS3>(dt, df);
						break;

					case VertexDataFormat.DF_COLOR:
						AddData<Color>(dt, df);
						break;

					default:
						throw new ArgumentOutOfRangeException("Data format " + df + " not supported.");
				}
			}

			// The binding array holds one entry per non-null slot, the same count Render fills in
			// slot order.
			int bufferCount = 0;

			for (int i = 0; i < (int)VertexDataType.DT_SIZE; i++)
			{
				if (vertexData[i] != null) bufferCount++;
			}

			bufferBindings = new Microsoft.Xna.Framework.Graphics.VertexBufferBinding[bufferCount];
		}

		public bool VertexLocked { get { return vertexLocked > 0; } }
		public bool IndexLocked { get { return indexLocked > 0; } }

		/// <summary>
		/// Refuses to release data while either side is locked. Afterwards vertexData is null, so
		/// the primitive must not be locked or rendered again.
		/// </summary>
		public void Deallocate()
		{
			if (IndexLocked && VertexLocked)
				throw new InvalidOperationException("Both index data and vertex data were locked when calling Primitive.Deallocate");
			else if (IndexLocked)
				throw new InvalidOperationException("Index data was locked when calling Primitive.Deallocate");
			else if (VertexLocked)
				throw new InvalidOperationException("Vertex data was locked when calling Primitive.Deallocate");

			indexData = null;
			vertexData = null;
			format = null;
		}

		public void Dispose()
		{
			Deallocate();
		}

		
		public IVertexFormat Format { get { return format; } }
		public int Indices { get { return indices; } }
		public int Vertices { get { return vertices; } }

		/// <summary>
		/// The size is in bytes, two per index; for 6 indices it is 12. A non-indexed primitive
		/// returns a zero pointer and zero size whether locked or not.
		/// </summary>
		IntPtr IPrimitive.GetIndexPtr(out int indexsize)
		{
			if (IndexLocked)
			{
				indexsize = indices * sizeof(short);
				return indexData.Pointer;
			}
			else
			{
				if (indexData == null)
				{
					indexsize = 0;
					return IntPtr.Zero;
				}
				else
					throw new InvalidOperationException("Attempted to get index data pointer while index data was not locked.");
			}
		}

		/// <summary>
		/// The pitch is the stride of that data type's own buffer, since each type lives in a
		/// separate array.
		/// </summary>
		IntPtr IPrimitive.GetVertexPtr(VertexDataType dt, out int pitch)
		{
			if (VertexLocked)
			{
				if (vertexData[(int)dt] == null)
					throw new ArgumentException("Attempted to get nonexistent data for " + dt + " from a primitive.");
				
				pitch = vertexData[(int)dt].Stride;
				return vertexData[(int)dt].Pointer;
			}
			else
			{
				throw new InvalidOperationException("Attempted to get vertex data pointer while vertex data was not locked.");
			}
		}

		/// <summary>
		/// Locks every present vertex buffer but counts the whole vertex side only once; the index
		/// counter moves only when index data exists.
		/// </summary>
		public void Lock()
		{
			for (int i = 0; i < (int)VertexDataType.DT_SIZE; i++) 
			{
				if (vertexData[i] != null) 
					vertexData[i].Lock();
			}

            System.Threading.Interlocked.Increment(ref this.vertexLocked);

			if (indexData != null) 
			{
				indexData.Lock();
			    System.Threading.Interlocked.Increment(ref this.indexLocked);
			}
		}

		/// <summary>
		/// Converts a vertex or index count into a primitive count, for example 6 for TriangleList
		/// gives 2, and 5 for TriangleStrip gives 3. Types without a case give 0.
		/// </summary>
		private int calculatePrimitives(int vertexReadCount)
		{
			switch (primitiveType) {
				case PrimitiveType.TriangleList:
				    return vertexReadCount/3;
				case PrimitiveType.TriangleStrip:
				    return vertexReadCount-2;
				case PrimitiveType.LineList:
				    return vertexReadCount/2;
				case PrimitiveType.LineStrip:
				    return vertexReadCount-1;
				default:
				    return 0;
			}
		}

		/// <summary>
		/// For indexed primitives the count read is the full index count, so vertexBegin and
		/// vertexEnd only matter when drawing without indices.
		/// </summary>
		public void Render(int vertexBegin, int vertexEnd)
		{
			int read;

			if (indices != 0)
			{
				read = indices;
			}
			else
			{
				read = vertexEnd - vertexBegin;
			}

            int numPrimitivesXNA = this.calculatePrimitives(read);

			int bufferCount=0;

			for (int i = 0; i < (int)VertexDataType.DT_SIZE; i++)
			{
				var data = vertexData[i];
				if (data!=null)
				{
					// Binding order follows data type order, matching the count made in the
					// constructor.
					data.SetData(vertexBuffers[(VertexDataType)i]);
					bufferBindings[bufferCount++] = vertexBuffers[(VertexDataType)i].Binding;
				}
			}
			
			device.Device.SetVertexBuffers(bufferBindings);

			if (indexData != null)
			{
				// Uploads all indices each time; the vertex range passed to the indexed draw is
				// the whole vertex count starting at 0.
				indexBuffer.SetData<short>(indexData.Data, indices);
                // Vertices start at offset 0 of each binding; indices start where SetData put them.
                device.Device.Indices = indexBuffer.Inner;
                device.Device.DrawIndexedPrimitives(this.primitiveType, 0, 0, this.vertices, indexBuffer.StartIndex, numPrimitivesXNA);
			}
			else
			{
                // The non-indexed draw starts at vertexBegin and draws vertexEnd minus vertexBegin
                // vertices turned into primitives.
                device.Device.DrawPrimitives(this.primitiveType, vertexBegin, numPrimitivesXNA);
			}
		}

		/// <summary>
		/// Mirrors Lock: each present buffer is unlocked and each counter is decremented once.
		/// </summary>
		public void Unlock()
		{
			for (int i = 0; i < (int)VertexDataType.DT_SIZE; i++)
			{
				if (vertexData[i] != null)
					vertexData[i].Unlock();
			}

            System.Threading.Interlocked.Decrement(ref this.vertexLocked);

			if (indexData != null)
			{
				indexData.Unlock();
                System.Threading.Interlocked.Decrement(ref this.indexLocked);
			}
		}
	}
}
