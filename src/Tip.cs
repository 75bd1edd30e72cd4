using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Nucleus
{
	/// <summary>
	/// This is used to create a "tip"
	/// </summary>
	public class Tip
	{
		#region Fields

		const float moveRate = 200.0f;
		Microsoft.DirectX.Direct3D.Font tipFont;
		Sprite tipSprite;
		Texture tipTexture; 
		Vector3 tipPosition;
		Vector3 tipCenter;
		Rectangle tipRect;
		Rectangle titleRect;
		string tipString;
		TipStates tipState;
		float tipTime;
		float startHeight;
		float textAlpha;
		Color textColor;
		Color titleColor;
		bool deleteMe = false;
		public bool DeleteMe
		{
			get
			{
				return deleteMe;
			}
		}
		#endregion
		/// <summary>
		/// Makes a 256x128 panel waiting below the bottom right of the screen, so that once risen
		/// by 196 it sits fully on screen under its heading and word-wrapped text.
		/// </summary>
		public Tip( string tipString, Device device )
		{
			this.tipString = tipString;
			tipFont = new Microsoft.DirectX.Direct3D.Font( device, new System.Drawing.Font( "Arial", 11 ) );
			tipSprite = new Sprite( device );
			tipTexture = TextureLoader.FromFile( device, GameEngine.MediaPath + @"textures\tip.png" );

			// The panel's centre starts 36 below its fully hidden height and ends 32 above the bottom.
			startHeight = Constants.game_height + 100;
			tipCenter = new Vector3( 128, 64, 0 );
			tipPosition = new Vector3( device.Viewport.Width - 144, startHeight, 0 );

			int left = (int)tipPosition.X - 128;
			int top = (int)startHeight - 196 - 64;
			titleRect = new Rectangle( left, top + 8, 256, 20 );
			tipRect = new Rectangle( left + 12, top + 34, 232, 88 );

			tipState = TipStates.Paused;
			tipTime = 3.0f;
			textAlpha = 0.0f;
			textColor = Color.FromArgb( 0, Color.Orange );
			titleColor = Color.FromArgb( 0, Color.White );
		}
		/// <summary>
		/// Runs the note panel one step per frame, with elapsedTime in seconds, through Paused,
		/// Rising, AlphaIn, Steady, AlphaOut and Falling. DeleteMe turns true once the panel is
		/// back down.
		/// </summary>
		public void Update( float elapsedTime )
		{
			//see what state are in
			if( tipState == TipStates.Paused )
			{
				tipTime -= elapsedTime;
				if( tipTime <= 0.0f )
				{
					tipState = TipStates.Rising;
					// tipTime is reused as the time the text stays fully opaque in Steady.
					tipTime = 3.0f;
				}
			}
			else if( tipState == TipStates.Rising )
			{
				// Screen Y grows downward, so this raises the panel. At 200 per second the
				// 196-unit rise takes about 0.98 s.
				tipPosition.Y -= moveRate * elapsedTime;
				if( tipPosition.Y <= startHeight - 196)
					tipState = TipStates.AlphaIn;

			}
			else if( tipState == TipStates.AlphaIn )
			{
				//set up next color							
				textAlpha += ( 250.0f * elapsedTime );
				// At 250 per second a full 0 to 255 fade takes about 1 s. Alpha is capped at 255
				// because Color.FromArgb throws above that.
				if( textAlpha >= 255 )
				{
					textAlpha = 255.0f;
					textColor = Color.FromArgb(255, Color.Orange );
					titleColor = Color.FromArgb(255, Color.White);
					tipState = TipStates.Steady;
				}
				else
				{
					textColor = Color.FromArgb((int)textAlpha, Color.Orange );
					titleColor = Color.FromArgb((int)textAlpha, Color.White );
				}

				
			}
			else if( tipState == TipStates.Steady )
			{
				tipTime -= elapsedTime;
				if( tipTime <= 0.0f )
					tipState = TipStates.AlphaOut;
			}
			else if( tipState == TipStates.AlphaOut )
			{
				// This is clamped at zero for the same reason, since a negative alpha would throw.
				textAlpha -= ( 250.0f * elapsedTime );
				//alpha blend away
				if( textAlpha <= 0.0f )
				{
					textColor = Color.FromArgb(0, Color.Orange );
					titleColor = Color.FromArgb(0, Color.White );
					tipState = TipStates.Falling;
				}
				else
				{
					textColor = Color.FromArgb((int)textAlpha, Color.Orange );
					titleColor = Color.FromArgb((int)textAlpha, Color.White );
				}
			}			
			else if( tipState == TipStates.Falling )
			{
				tipPosition.Y += moveRate * elapsedTime;
				// The fall ends at the height where Rising began.
				if( tipPosition.Y >= startHeight)
					deleteMe = true;
			}


		}
		~Tip()
		{
			Dispose();
		} 
		/// <summary>
		/// dispose of tip
		/// </summary>
		public void Dispose()
		{
			// Each field is nulled after disposal, so a later call from the finalizer does
			// nothing.
			if( tipSprite != null )
			{
				tipSprite.Dispose();
				tipSprite = null;
			}
			if( tipTexture != null )
			{
				tipTexture.Dispose();
				tipTexture = null;
			}
			if( tipFont != null )
			{
				tipFont.Dispose();
				tipFont = null;
			}
		}
		/// <summary>
		/// draw the tip
		/// </summary>
		public void Draw(Device device)
		{
			tipSprite.Begin(SpriteFlags.AlphaBlend );
			tipSprite.Draw( tipTexture, tipCenter, tipPosition, Color.FromArgb(-1426063361 ) ); //semitransparent white 0xAAFFFFFF is too large for a signed int, so it is written as a negative number
			tipFont.DrawText(tipSprite, "Lab Notes:", titleRect, DrawTextFormat.Center | DrawTextFormat.NoClip, titleColor );
			tipFont.DrawText(tipSprite, tipString, tipRect, DrawTextFormat.WordBreak | DrawTextFormat.Center | DrawTextFormat.NoClip, textColor );
			tipSprite.End();
		}
	}
}
