/*
 * Bundles a piece of text with a color and a rectangle, each set by the constructor.
 */
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace Nucleus{
	public class InstructionText{
		string text;
		Color color;
		Rectangle rect;

		public InstructionText(string text, Color color, Rectangle rect){
			this.text = text;
			this.color = color;
			this.rect = rect;
		}

		public string Text{
			get{
				return text;
			}
			// Only the text can change after construction; the color and rectangle keep their
			// constructor values.
			set{
				text = value;
			}
		}
		public Rectangle Rect{
			get{
				return rect;
			}
		}
		public Color TextColor{
			get{
				return color;
			}
		}

	}
}
