using System.Drawing;

namespace Nucleus
{
	/// <summary>
	/// Summary description for ComboText.
	/// </summary>
	public class ComboText
	{
		private float curAlpha;
		private string text;
		private Color baseColor;
		private Rectangle rect;

		/// <summary>
		/// The text starts fully opaque, centred on the given point.
		/// </summary>
		public ComboText(Color color, Point location, string text)
		{
			curAlpha = 255;
			baseColor = color;
			this.text = text;
			rect = new Rectangle(location.X, location.Y, 0, 0);
		}

		public Rectangle Rect
		{
			get	{ return rect; }
		}

		public int RectY
		{
			get { return rect.Y; }
		}

		public Color GetColor
		{
			get	{ return baseColor; }
		}

		public string Text
		{
			get	{ return text; }
		}
		
		/// <summary>
		/// Fades about 100 alpha units per second of elapsed time and returns false once the text
		/// has fully faded.
		/// </summary>
		public bool UpdateAlpha(float elapsedTime)
		{
			// curAlpha is only ever lowered here, so the fade never reverses.
			curAlpha -= (elapsedTime*100);

			if(curAlpha > 0)
			{
				baseColor = Color.FromArgb((int)curAlpha, baseColor);
				return  true;
			}
			else
				return false;
		}
	}
}
