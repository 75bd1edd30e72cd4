// Stand-in for the Managed Direct3D device: draws plainly with System.Drawing on a back buffer Bitmap.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace Microsoft.DirectX.Direct3D
{
	public enum Format { X8R8G8B8 = 22, A8R8G8B8 = 21, R5G6B5 = 23, X1R5G5B5 = 24, A1R5G5B5 = 25 }
	public enum DeviceType { Hardware = 1, Reference = 2 }
	[Flags]
	public enum CreateFlags { PureDevice = 0x10, SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }
	public enum Usage { QueryPostPixelShaderBlending }
	public enum ResourceType { Textures }
	[Flags]
	public enum ClearFlags { Target = 1, ZBuffer = 2 }
	public enum LightType { Directional = 3 }
	public enum TextureFilter { Linear = 2, Anisotropic = 3 }
	public enum PrimitiveType { LineStrip = 3, TriangleList = 4 }
	[Flags]
	public enum VertexFormats { Position = 2, Diffuse = 0x40 }

	/// <summary>
	/// The device: a back buffer Bitmap of the presentation size, shown on the render window by Present.
	/// </summary>
	public class Device : IDisposable
	{
		Control renderWindow;
		Bitmap backBuffer;
		internal Graphics Graphics;

		public Device(Control renderWindow, PresentParameters presentParams, CreateFlags behaviorFlags)
		{
			this.renderWindow = renderWindow;
			backBuffer = new Bitmap(presentParams.BackBufferWidth, presentParams.BackBufferHeight);
			Graphics = Graphics.FromImage(backBuffer);
			Viewport = new Viewport(backBuffer.Width, backBuffer.Height);
			for (int i = 0; i < Lights.Length; i++)
				Lights[i] = new Light();
			SamplerState[0] = new Sampler();
		}

		public Bitmap BackBuffer
		{
			get { return backBuffer; }
		}

		public Viewport Viewport;
		public readonly Transforms Transform = new Transforms();
		public readonly Light[] Lights = new Light[8];
		public readonly Sampler[] SamplerState = new Sampler[1];
		public readonly RenderStates RenderState = new RenderStates();
		public VertexFormats VertexFormat;
		public Material Material;

		/// <summary>
		/// Fills the back buffer with the colour; there is no depth or stencil buffer.
		/// </summary>
		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
			if ((flags & ClearFlags.Target) != 0)
				Graphics.Clear(color);
		}

		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		/// <summary>
		/// Paints the back buffer onto the render window.
		/// </summary>
		public void Present()
		{
			using (Graphics g = renderWindow.CreateGraphics())
				g.DrawImageUnscaled(backBuffer, 0, 0);
		}

		/// <summary>
		/// Textures are not applied to primitives or meshes, so this does nothing.
		/// </summary>
		public void SetTexture(int stage, Texture texture)
		{
		}

		/// <summary>
		/// Draws PositionColored vertices through World x View x Projection: a line strip as
		/// connected lines, a triangle list as filled triangles, each in its first vertex's colour.
		/// </summary>
		public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData)
		{
			CustomVertex.PositionColored[] v = (CustomVertex.PositionColored[])vertexStreamZeroData;
			Matrix m = Matrix.Multiply(Matrix.Multiply(Transform.World, Transform.View), Transform.Projection);
			if (primitiveType == PrimitiveType.LineStrip)
			{
				PointF[] points = new PointF[primitiveCount + 1];
				for (int i = 0; i <= primitiveCount; i++)
					points[i] = Project(v[i].Position, m);
				// Each run of lines that share a colour is drawn in one call.
				for (int start = 0, end = 1; end <= primitiveCount; start = end++)
				{
					while (end < primitiveCount && v[end].Color == v[start].Color)
						end++;
					PointF[] run = new PointF[end - start + 1];
					Array.Copy(points, start, run, 0, run.Length);
					using (Pen pen = new Pen(Color.FromArgb(v[start].Color)))
						Graphics.DrawLines(pen, run);
				}
			}
			else
			{
				for (int i = 0; i < primitiveCount * 3; i += 3)
				{
					PointF[] triangle = { Project(v[i].Position, m), Project(v[i + 1].Position, m), Project(v[i + 2].Position, m) };
					using (SolidBrush brush = new SolidBrush(Color.FromArgb(v[i].Color)))
						Graphics.FillPolygon(brush, triangle);
				}
			}
		}

		/// <summary>
		/// Screen point of p, taken to clip space by m, then through the viewport.
		/// </summary>
		internal PointF Project(Vector3 p, Matrix m)
		{
			Vector3 ndc = Vector3.TransformCoordinate(p, m);
			return new PointF((ndc.X + 1) / 2 * Viewport.Width, (1 - ndc.Y) / 2 * Viewport.Height);
		}

		public void Dispose()
		{
			Graphics.Dispose();
			backBuffer.Dispose();
		}
	}

	public struct Viewport
	{
		public int Width;
		public int Height;

		public Viewport(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	public class Transforms
	{
		public Matrix World = Matrix.Identity;
		public Matrix View = Matrix.Identity;
		public Matrix Projection = Matrix.Identity;
	}

	/// <summary>
	/// A light's settings, kept but not used: there is no shading.
	/// </summary>
	public class Light
	{
		public ColorValue DiffuseColor;
		public Vector3 Position;
		public LightType Type;
		public bool Enabled;
	}

	/// <summary>
	/// Sampler settings, kept but not used: there is no filtering.
	/// </summary>
	public class Sampler
	{
		public TextureFilter MinFilter;
		public TextureFilter MagFilter;
		public TextureFilter MipFilter;
	}

	/// <summary>
	/// Render states, kept but not used: vertex colours always show, unlit.
	/// </summary>
	public class RenderStates
	{
		public bool Lighting = true;
		public bool ColorVertex = true;
	}

	/// <summary>
	/// Surface colours; only Diffuse is drawn.
	/// </summary>
	public struct Material
	{
		public Color Diffuse;
		public Color Ambient;
	}

	public class CustomVertex
	{
		/// <summary>
		/// An untransformed vertex with an ARGB colour.
		/// </summary>
		public struct PositionColored
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
			public Vector3 Position;
			public int Color;

			public PositionColored(Vector3 position, int color)
			{
				Position = position;
				Color = color;
			}
		}
	}

	public class PresentParameters
	{
		public int BackBufferWidth;
		public int BackBufferHeight;
		public bool Windowed;
	}

	public struct SurfaceDescription
	{
		public int Width;
		public int Height;
	}

	public struct DisplayMode
	{
		public int Width;
		public int Height;
		public Format Format;
	}

	public class DeviceCaps
	{
		public bool SupportsHardwareTransformAndLight = true;
		public bool SupportsPureDevice = true;
	}

	public class FilterCaps
	{
		public bool SupportsMinifyAnisotropic = true;
		public bool SupportsMinifyLinear = true;
		public bool SupportsMagnifyAnisotropic = true;
		public bool SupportsMagnifyLinear = true;
		public bool SupportsMipMapLinear = true;
	}

	/// <summary>
	/// What a capable hardware device offers.
	/// </summary>
	public class Caps
	{
		public int AdapterOrdinal;
		public DeviceType DeviceType;
		public int MaxActiveLights = 8;
		public DeviceCaps DeviceCaps = new DeviceCaps();
		public Version VertexShaderVersion = new Version(1, 1);
		public FilterCaps TextureFilterCaps = new FilterCaps();
	}

	public static class Manager
	{
		public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			Caps caps = new Caps();
			caps.AdapterOrdinal = adapter;
			caps.DeviceType = deviceType;
			return caps;
		}

		/// <summary>
		/// Every format serves every use here, since drawing goes through System.Drawing.
		/// </summary>
		public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, Format checkFormat)
		{
			return true;
		}
	}
}
