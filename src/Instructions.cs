/*
 * Shows the game's rules one page at a time and pages through them on mouse clicks. The
 * constructor lays out a title, body and footer line across the viewport and fills them from row 0
 * of the pages table. Each click moves to the next row, and a click on the final row sets DeleteMe
 * instead. Draw renders the three lines through one sprite, and Dispose frees the sprite and font.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace Nucleus
{
	/// <summary>
	/// Pages of the rules; each mouse click turns the page, and a click on the last page sets DeleteMe.
	/// </summary>
	public class Instructions
	{
		/// <summary>
		/// Title and text of each page.
		/// </summary>
		static readonly string[,] pages =
		{
			{ "How to Play", "Particles circle the nucleus on their orbits. Click a free particle to take it and drag it around: its orbit stretches to follow while the other particles keep to theirs. Smash it into particles of the same color to make a Combo, then let go. The particles of a combo fly into the nucleus and make it grow." },
			{ "Clusters and Chains", "A Cluster is a combo of 3 or more particles smashed together.\n\nTwo separate groups of particles in the same combo make a Chain. Each chain multiplies your combo score x2!" },
			{ "Cascades", "Start a new combo before the previous one reaches the nucleus to begin a Cascade.\n\nCascades are cumulative: keep them going for big points!" },
			{ "The Nucleus", "The nucleus slowly decays on its own, so keep feeding it. Smashing particles of clashing colors drains it, and sparks fly. If the nucleus empties, the game is over.\n\nParticles taken in by the nucleus come back onto the orbits one at a time." },
			{ "Goals and Time", "Each level has goals, listed at the top left of the screen. Meet them all before the clock runs out to complete the level and go on to the next. Select Level lets you play again any level you have reached." },
			{ "Arcade Mode and the Menu", "Arcade Mode has no clock: play for as long as the nucleus lasts. As your score rises, more orbits, more particles, faster orbits and more colors join in.\n\nPress Escape during a game to pause it and show the menu; Escape again, or Continue, goes back to the game." }
		};

		Sprite instructionsSprite;
		Microsoft.DirectX.Direct3D.Font instructionsFont;
		InstructionText title;
		InstructionText text;
		InstructionText footer;
		/// <summary>
		/// Row index into the first dimension of pages; it reaches the row count only at the click
		/// that sets deleteMe.
		/// </summary>
		int page = 0;

		/// <summary>
		/// Only ever set to true, so once the last page is passed these instructions stay finished.
		/// </summary>
		bool deleteMe = false;
		public bool DeleteMe
		{
			get { return deleteMe; }
		}

		public Instructions(Device device)
		{
			instructionsSprite = new Sprite(device);
			instructionsFont = new Microsoft.DirectX.Direct3D.Font(device, new System.Drawing.Font("Arial", 14));

			int width = device.Viewport.Width;
			// Title and footer span the full width; the body is inset 60 on each side, so a
			// 640-wide viewport gives a 520-wide body starting at x 60, and the footer sits 50
			// above the bottom edge.
			title = new InstructionText(null, Color.Orange, new Rectangle(0, 60, width, 30));
			text = new InstructionText(null, Color.White, new Rectangle(60, 120, width - 120, 280));
			footer = new InstructionText(null, Color.LightGray, new Rectangle(0, device.Viewport.Height - 50, width, 30));
			// The lines start with null text, so this call is what gives the first Draw something
			// to show.
			ShowPage();
		}

		/// <summary>
		/// Puts the current page's title, text and page number into the lines.
		/// </summary>
		void ShowPage()
		{
			int count = pages.GetLength(0);
			title.Text = pages[page, 0];
			text.Text = pages[page, 1];
			// On the first of six pages this gives "Page 1 of 6  -  click to go on"; only the last
			// page invites a return to the menu.
			footer.Text = "Page " + (page + 1) + " of " + count + (page + 1 < count ? "  -  click to go on" : "  -  click to return to the menu");
		}

		/// <summary>
		/// Turns the page; after the last one the instructions are done.
		/// </summary>
		public void OnMouseDown(object sender, MouseEventArgs e)
		{
			// On the last page (index 5 of 6) the increment makes page equal 6, and returning here
			// keeps ShowPage from reading that nonexistent row.
			if (++page == pages.GetLength(0))
			{
				deleteMe = true;
				return;
			}
			ShowPage();
		}

		public void Draw(Device device)
		{
			instructionsSprite.Begin(SpriteFlags.AlphaBlend);
			instructionsFont.DrawText(instructionsSprite, title.Text, title.Rect, DrawTextFormat.Center | DrawTextFormat.NoClip, title.TextColor);
			// Only the body uses WordBreak, so it wraps inside its rectangle while the title and
			// footer stay on one centred line.
			instructionsFont.DrawText(instructionsSprite, text.Text, text.Rect, DrawTextFormat.WordBreak | DrawTextFormat.NoClip, text.TextColor);
			instructionsFont.DrawText(instructionsSprite, footer.Text, footer.Rect, DrawTextFormat.Center | DrawTextFormat.NoClip, footer.TextColor);
			instructionsSprite.End();
		}

		public void Dispose()
		{
			// Clearing each field after disposing it makes a second Dispose call do nothing.
			if (instructionsSprite != null)
			{
				instructionsSprite.Dispose();
				instructionsSprite = null;
			}
			if (instructionsFont != null)
			{
				instructionsFont.Dispose();
				instructionsFont = null;
			}
		}
	}
}
