// Stand-in for the Managed Direct3D extensions (Mesh, Font, Sprite, Texture, TextureLoader), drawn with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.DirectX;

namespace Microsoft.DirectX.Direct3D
{
	[Flags]
	public enum DrawTextFormat { Center = 0x1, VerticalCenter = 0x4, WordBreak = 0x10, NoClip = 0x100 }
	[Flags]
	public enum SpriteFlags { AlphaBlend = 0x10 }

	public struct IntersectInformation
	{
	}

	/// <summary>
	/// A sphere mesh, drawn as a filled circle.
	/// </summary>
	public class Mesh : IDisposable
	{
		Device device;
		float radius;

		Mesh(Device device, float radius)
		{
			this.device = device;
			this.radius = radius;
		}

		public static Mesh Sphere(Device device, float radius, int slices, int stacks)
		{
			return new Mesh(device, radius);
		}

		/// <summary>
		/// Draws a circle in the device material's diffuse colour at the projected World
		/// translation, with the projected radius.
		/// </summary>
		public void DrawSubset(int attributeId)
		{
			Transforms t = device.Transform;
			Vector3 center = Vector3.TransformCoordinate(new Vector3(), Matrix.Multiply(t.World, t.View));
			Vector3 edge = center + new Vector3(0, radius, 0);
			PointF c = device.Project(center, t.Projection);
			float r = Math.Abs(device.Project(edge, t.Projection).Y - c.Y);
			using (SolidBrush brush = new SolidBrush(device.Material.Diffuse))
				device.Graphics.FillEllipse(brush, c.X - r, c.Y - r, 2 * r, 2 * r);
		}

		/// <summary>
		/// Whether the ray (origin + t * direction, t >= 0) meets the sphere, in the mesh's own space.
		/// </summary>
		public bool Intersect(Vector3 rayPos, Vector3 rayDir, out IntersectInformation closestHit)
		{
			closestHit = new IntersectInformation();
			// Solves |pos + t * dir| = radius for t.
			float a = rayDir.X * rayDir.X + rayDir.Y * rayDir.Y + rayDir.Z * rayDir.Z;
			float b = 2 * (rayPos.X * rayDir.X + rayPos.Y * rayDir.Y + rayPos.Z * rayDir.Z);
			float c = rayPos.X * rayPos.X + rayPos.Y * rayPos.Y + rayPos.Z * rayPos.Z - radius * radius;
			float d = b * b - 4 * a * c;
			if (d < 0)
				return false;
			// The far crossing ahead of the origin means a hit, also from inside the sphere.
			return (-b + (float)Math.Sqrt(d)) / (2 * a) >= 0;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// An image loaded from a file.
	/// </summary>
	public class Texture : IDisposable
	{
		internal Bitmap Image;

		internal Texture(Bitmap image)
		{
			Image = image;
		}

		public void Dispose()
		{
			Image.Dispose();
		}
	}

	public static class TextureLoader
	{
		/// <summary>
		/// Reads the image through a FileStream, so a missing file throws.
		/// </summary>
		public static Texture FromFile(Device device, string srcFile)
		{
			using (FileStream stream = new FileStream(srcFile, FileMode.Open, FileAccess.Read))
			using (Image image = System.Drawing.Image.FromStream(stream))
				return new Texture(new Bitmap(image));
		}
	}

	/// <summary>
	/// Draws images straight onto the device's back buffer.
	/// </summary>
	public class Sprite : IDisposable
	{
		Device device;

		public Sprite(Device device)
		{
			this.device = device;
		}

		public void Begin(SpriteFlags flags)
		{
		}

		public void End()
		{
		}

		/// <summary>
		/// Draws srcRectangle of the texture (all of it when empty) with position - center at its
		/// top-left, faded by the colour's alpha.
		/// </summary>
		public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, Color color)
		{
			if (srcRectangle.IsEmpty)
				srcRectangle = new Rectangle(Point.Empty, srcTexture.Image.Size);
			Rectangle dest = new Rectangle((int)(position.X - center.X), (int)(position.Y - center.Y), srcRectangle.Width, srcRectangle.Height);
			using (ImageAttributes fade = new ImageAttributes())
			{
				ColorMatrix m = new ColorMatrix();
				m.Matrix33 = color.A / 255f;
				fade.SetColorMatrix(m);
				device.Graphics.DrawImage(srcTexture.Image, dest, srcRectangle.X, srcRectangle.Y, srcRectangle.Width, srcRectangle.Height, GraphicsUnit.Pixel, fade);
			}
		}

		public void Draw(Texture srcTexture, Vector3 center, Vector3 position, Color color)
		{
			Draw(srcTexture, Rectangle.Empty, center, position, color);
		}

		public void Draw(Texture srcTexture, Vector3 center, Vector3 position, int color)
		{
			Draw(srcTexture, Rectangle.Empty, center, position, Color.FromArgb(color));
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Draws text with a copy of the given GDI+ font.
	/// </summary>
	public class Font : IDisposable
	{
		Device device;
		System.Drawing.Font font;

		public Font(Device device, System.Drawing.Font font)
		{
			this.device = device;
			this.font = (System.Drawing.Font)font.Clone();
		}

		/// <summary>
		/// Draws the text in rect with the format's alignment; a zero-size rect places the text at
		/// its point (centred on it with Center). Returns the text's height.
		/// </summary>
		public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
		{
			using (StringFormat f = new StringFormat())
			using (SolidBrush brush = new SolidBrush(color))
			{
				if ((format & DrawTextFormat.Center) != 0)
					f.Alignment = StringAlignment.Center;
				if ((format & DrawTextFormat.VerticalCenter) != 0)
					f.LineAlignment = StringAlignment.Center;
				if ((format & DrawTextFormat.WordBreak) == 0)
					f.FormatFlags |= StringFormatFlags.NoWrap;
				if ((format & DrawTextFormat.NoClip) != 0)
					f.FormatFlags |= StringFormatFlags.NoClip;
				Graphics g = device.Graphics;
				if (rect.Width == 0 && rect.Height == 0)
				{
					g.DrawString(text, font, brush, rect.Location, f);
					return (int)g.MeasureString(text, font, rect.Location, f).Height;
				}
				float height = g.MeasureString(text, font, rect.Width, f).Height;
				RectangleF layout = rect;
				// GDI+ leaves out lines below the rectangle, so it is stretched to hold them all.
				if ((format & DrawTextFormat.NoClip) != 0 && height > rect.Height)
				{
					if ((format & DrawTextFormat.VerticalCenter) != 0)
						layout.Y -= (height - rect.Height) / 2;
					layout.Height = height;
				}
				g.DrawString(text, font, brush, layout, f);
				return (int)height;
			}
		}

		public void OnLostDevice()
		{
		}

		public void OnResetDevice()
		{
		}

		public void Dispose()
		{
			font.Dispose();
		}
	}
}
