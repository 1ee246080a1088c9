// Stand-in for Managed DirectX's Microsoft.DirectX.Direct3D namespace: only the members that the two
// viewers call. The Device is a plain stand-in for the graphics card: it draws nothing, but keeps
// what it is given, so a program's result can be read off it and its buffers.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware = 1 }
	[Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20, MixedVertexProcessing = 0x80 }
	public enum SwapEffect { Discard = 1 }
	public enum DepthFormat { D16 = 80 }
	public enum Cull { None = 1 }
	public enum FillMode { Point = 1, WireFrame = 2, Solid = 3 }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	public enum PrimitiveType { TriangleList = 4 }
	[Flags] public enum Usage { WriteOnly = 8 }
	public enum Pool { Default = 0 }
	[Flags] public enum VertexFormats { Position = 2, Diffuse = 0x40 }

	public class PresentParameters
	{
		public bool Windowed, EnableAutoDepthStencil;
		public SwapEffect SwapEffect;
		public DepthFormat AutoDepthStencilFormat;
	}

	public class CustomVertex
	{
		public struct PositionColored
		{
			public float X, Y, Z;
			public int Color;
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
		}
	}

	public class RenderStates
	{
		public Cull CullMode;
		public bool Lighting, ZBufferEnable;
		public FillMode FillMode;
	}

	public class Transforms
	{
		public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
	}

	// What the buffers share: the device memory behind them, here only whether it was released.
	public class Resource : IDisposable
	{
		public bool Disposed;

		public void Dispose()
		{
			Disposed = true;
		}
	}

	public class VertexBuffer : Resource
	{
		private Array data;

		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
			data = Array.CreateInstance(typeVertexType, numVerts);
		}

		// The buffer's own array: what is written into it stays after Unlock.
		public Array Lock(int offsetToLock, int sizeToLock)
		{
			return data;
		}

		public void Unlock()
		{
		}
	}

	public class IndexBuffer : Resource
	{
		private Array data;

		public IndexBuffer(Type typeIndices, int numberIndices, Device device, Usage usage, Pool pool)
		{
			data = Array.CreateInstance(typeIndices, numberIndices);
		}

		public void SetData(object data, int lockAtOffset, int flags)
		{
			((Array)data).CopyTo(this.data, lockAtOffset);
		}
	}

	public class Device : IDisposable
	{
		public RenderStates RenderState = new RenderStates();
		public Transforms Transform = new Transforms();
		public VertexFormats VertexFormat;
		public IndexBuffer Indices;
		public event EventHandler DeviceReset;

		// What the program handed on: the window, the stream source, the last clear colour, the last
		// draw call and whether the device was released.
		public Control RenderWindow;
		public VertexBuffer StreamSource;
		public Color ClearColor;
		public PrimitiveType DrawnType;
		public int DrawnVertexCount, DrawnPrimitiveCount;
		public object DrawnVertices;
		public bool Disposed;

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			RenderWindow = renderWindow;
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
			ClearColor = color;
		}

		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		public void Present()
		{
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
			StreamSource = streamData;
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
		{
			DrawnType = primitiveType;
			DrawnVertexCount = numVertices;
			DrawnPrimitiveCount = primCount;
		}

		public void DrawIndexedUserPrimitives(PrimitiveType primitiveType, int minVertexIndex, int numVertexIndices, int primitiveCount, object indexData, bool indexData16Bit, object vertexStreamZeroData)
		{
			DrawnType = primitiveType;
			DrawnVertexCount = numVertexIndices;
			DrawnPrimitiveCount = primitiveCount;
			DrawnVertices = vertexStreamZeroData;
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}
}
