/*
 * Holds a line of text with its colour, rectangle and a separate alpha; TextColor merges colour
 * and alpha on each read, and RectY moves the rectangle vertically.
 */
using System.Drawing;

namespace Nucleus
{
	/// <summary>
	/// Summary description for CreditText.
	/// </summary>
	public class CreditText
	{
		private string text;
		private Color color;
		private float alpha;
		private Rectangle rect;

		public CreditText(string text, Color color, Rectangle rect, float alpha)
		{
			this.text = text;
			this.color = color;
			this.rect = rect;
			this.alpha = alpha;
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public Color TextColor
		{
			// Alpha is truncated to int and must lie from 0 to 255, or Color.FromArgb throws.
			get { return Color.FromArgb((int)alpha,color); }
		}

		public float TextAlpha
		{
			get { return alpha; }
			set { alpha = value; }
		}

		public Rectangle Rect
		{
			get { return rect; }
		}

		public int RectY
		{
			get { return rect.Y; }
			set	{ rect.Y = value; }
		}
	}
}
