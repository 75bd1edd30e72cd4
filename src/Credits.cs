/*
 * Plays a timed credits sequence over a logo. Update moves through the states Waiting, AlphaIn,
 * Steady, Rising and AlphaOut using the frame's elapsed seconds. It scrolls and fades the
 * CreditText entries and lowers the logo alpha. Draw renders the current result in one
 * alpha-blended sprite batch. The owner calls Update and Draw each frame and polls DeleteMe to
 * learn when the sequence has finished. Dispose releases the sprite, texture and font.
 */
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Nucleus
{
	public class Credits
	{
        #region Class Constants

        /// <summary>
        /// Scroll speed in pixels per second. Rising and AlphaOut turn it into whole-pixel steps.
        /// </summary>
        private const float moveRate = 40.0f;
        /// <summary>
        /// Row height and the step between groups. A double space leaves 22 blank pixels under a
        /// 36-pixel row.
        /// </summary>
        private const int singleSpace = 36;
        private const int doubleSpace = 58;

        #endregion

        #region Private Attributes

		private Sprite creditsSprite = null;
		private Texture logoTexture = null;

		private Vector3 logoPosition = new Vector3(0, Constants.game_height / 2.0f - 150, 0.0f);
		/// <summary>
		/// Sprite.Draw places this texel of the logo at logoPosition, so that point sits 150 pixels
		/// above mid-screen.
		/// </summary>
		private Vector3 logoCenter = new Vector3(128, 32, 0.0f);
		/// <summary>
		/// Lowered only in AlphaOut, by 1 per pixel step, so reaching 0 takes about 6.4 s at 40
		/// pixels per second.
		/// </summary>
		private int logoAlpha = 255;

		private Microsoft.DirectX.Direct3D.Font creditsFont = null;

		private ArrayList creditText = null;	
		
		#endregion
		
		//credit information
		private float moveOne;
		private CreditStates creditState;
		/// <summary>
		/// Counts down the one-second Waiting delay and then the five-second Steady hold.
		/// </summary>
		private float creditsTime;

		/// <summary>
		/// Lines whose top reaches this height fade while scrolling. At 5 alpha per pixel, a line
		/// is gone 51 pixels later (255 / 5).
		/// </summary>
		private int alphaOutHeight = Constants.game_height / 2 - 350 - singleSpace;
		private int halfScreenHeight = Constants.game_height / 2;

        //booleans to end the game and to take the class off the workload
		private bool endGame;
		public bool EndGame
		{
			get { return endGame; }
		}

		private bool deleteMe;
		public bool DeleteMe
		{
			get { return deleteMe; }
		}

		/// <summary>
		/// The first four lines wait under the logo to fade in; the rest start below the screen.
		/// The ending credits add a closing pair, which fades out with the logo.
		/// </summary>
		public Credits(Device device, bool endGame)
		{
			this.endGame = endGame;

			creditsSprite = new Sprite(device);
			creditsFont = new Microsoft.DirectX.Direct3D.Font(device, new System.Drawing.Font("Arial", 16));
			logoTexture = TextureLoader.FromFile(device, GameEngine.MediaPath + @"textures\logo.png");
			// Taken from the viewport so the logo is centred for the device's actual width.
			logoPosition.X = device.Viewport.Width / 2;

			int width = device.Viewport.Width;
			// Tops of the first group relative to half height: -90, -54, +4, +40.
			int y = halfScreenHeight - 90;
			creditText = new ArrayList();
			creditText.Add(new CreditText("Game design and programming", Color.Orange, new Rectangle(0, y, width, singleSpace), 0.0f));
			creditText.Add(new CreditText("Sam Carter", Color.White, new Rectangle(0, y += singleSpace, width, singleSpace), 0.0f));
			creditText.Add(new CreditText("Published by", Color.Orange, new Rectangle(0, y += doubleSpace, width, singleSpace), 0.0f));
			creditText.Add(new CreditText("Blue Lantern Games", Color.White, new Rectangle(0, y += singleSpace, width, singleSpace), 0.0f));

			// These lines start just below the visible area at full alpha, so they appear by
			// scrolling rather than fading.
			y = Constants.game_height;
			creditText.Add(new CreditText("\u00a9 2005 Blue Lantern Games", Color.LightGray, new Rectangle(0, y, width, singleSpace), 255.0f));
			creditText.Add(new CreditText("Thanks for playing!", Color.White, new Rectangle(0, y += doubleSpace, width, singleSpace), 255.0f));
			if(endGame)
			{
				creditText.Add(new CreditText("Congratulations!", Color.Orange, new Rectangle(0, y += doubleSpace, width, singleSpace), 255.0f));
				creditText.Add(new CreditText("You have mastered the Nucleus.", Color.White, new Rectangle(0, y += singleSpace, width, singleSpace), 255.0f));
			}

			creditState = CreditStates.Waiting;
			creditsTime = 1.0f;
		}

		public void Update(float elapsedTime)
		{
			switch(creditState)
			{
				case CreditStates.Waiting:
					creditsTime -= elapsedTime;

					if(creditsTime <= 0.0f)
					{
						creditState = CreditStates.AlphaIn;
						// AlphaIn leaves this value untouched; it becomes the Steady hold once the
						// fade completes.
						creditsTime = 5.0f;
					}

					break;
				
				case CreditStates.AlphaIn:
					CreditText ct = (CreditText)creditText[0];

					// At 250 per second, lines starting at 0 reach full alpha in just over a
					// second. All four rise together, so testing the fourth below is enough.
					ct.TextAlpha += 250.0f * elapsedTime;

					if(ct.TextAlpha > 255.0f)
						ct.TextAlpha = 255.0f;

					creditText[0] = ct;

					ct = (CreditText)creditText[1];

					ct.TextAlpha += 250.0f * elapsedTime;

					if(ct.TextAlpha > 255.0f)
						ct.TextAlpha = 255.0f;

					creditText[1] = ct;

					ct = (CreditText)creditText[2];

					ct.TextAlpha += 250.0f * elapsedTime;

					if(ct.TextAlpha > 255.0f)
						ct.TextAlpha = 255.0f;

					creditText[2] = ct;

					ct = (CreditText)creditText[3];

					ct.TextAlpha += 250.0f * elapsedTime;

					if(ct.TextAlpha > 255.0f)
						ct.TextAlpha = 255.0f;

					creditText[3] = ct;

					if(ct.TextAlpha >= 255.0f)
					{
						creditState = CreditStates.Steady;
					}

					break;

				case CreditStates.Steady:
					creditsTime -= elapsedTime;

					if(creditsTime <= 0.0f)
					{
						creditState = CreditStates.Rising;
					}

					break;

				case CreditStates.Rising:
					// Example: at 0.016 s per frame, moveOne becomes 0.64, then 1.28. That gives a
					// 1-pixel step, and the modulo below keeps 0.28, so speed does not depend on
					// frame rate.
					moveOne += elapsedTime * Credits.moveRate;

					if(moveOne >= 1.0f)
					{
						int counter = 0;
						
						foreach(CreditText c in creditText)
						{
							c.RectY -= (int)moveOne;

							if(c.RectY <= alphaOutHeight)
							{
								c.TextAlpha -= (int)moveOne * 5;

								if(c.TextAlpha < 0.0f)
									c.TextAlpha = 0.0f;
							}

							counter++;

							//if we reached the end of the text
							if(counter == creditText.Count && c.RectY < halfScreenHeight)
							{
								if(endGame)
								{
									creditState = CreditStates.AlphaOut;
								}
								else
								{
									deleteMe = true;
								}
							}
						}

						moveOne %= 1.0f;
					}

					break;

				case CreditStates.AlphaOut:
					moveOne += elapsedTime * Credits.moveRate;

					if(moveOne >= 1.0f)
					{
						// Scrolling has stopped here. The last two lines lose 2 per step, so they
						// vanish in about half the time the logo takes.
						logoAlpha -= (int)moveOne;

						if(logoAlpha <= 0)
						{
							logoAlpha = 0;

							deleteMe = true;
						}

						CreditText last = (CreditText)creditText[creditText.Count - 1];

						last.TextAlpha -= (int)moveOne * 2;

						if(last.TextAlpha < 0.0f)
							last.TextAlpha = 0.0f;

						creditText[creditText.Count - 1] = last;

						last = (CreditText)creditText[creditText.Count - 2];

						last.TextAlpha -= (int)moveOne * 2;

						if(last.TextAlpha < 0.0f)
							last.TextAlpha = 0.0f;

						creditText[creditText.Count - 2] = last;

						moveOne %= 1.0f;
					}

					break;
			}
		}

		~Credits()
		{
			Dispose();
		}

		public void Dispose()
		{
			// The null checks and resets make repeated calls, including the finalizer's, do
			// nothing further.
			if(creditsSprite != null)
			{
				creditsSprite.Dispose();
				creditsSprite = null;
			}

			if(logoTexture != null)
			{
				logoTexture.Dispose();
				logoTexture = null;
			}

			if(creditsFont != null)
			{
				creditsFont.Dispose();
				creditsFont = null;
			}
		}

		public void Draw(Device device)
		{
			// AlphaBlend is what makes the logo and text alpha values show as fades.
			creditsSprite.Begin(SpriteFlags.AlphaBlend);

			creditsSprite.Draw(logoTexture, Rectangle.Empty, logoCenter, logoPosition, Color.FromArgb(logoAlpha, Color.White));

			foreach(CreditText c in creditText)
			{
				if(c == null)
					continue;

				// Skips faded-out lines and the first group before it fades in.
				if(c.TextAlpha <= 0.0f)
					continue;

				// Each rect spans the full viewport width, so Center puts the text mid-screen.
				// NoClip lets it draw past its rect.
				creditsFont.DrawText(creditsSprite, c.Text, c.Rect, DrawTextFormat.Center | DrawTextFormat.WordBreak | DrawTextFormat.NoClip, c.TextColor);
			}

			creditsSprite.End();
		}
	}
}
