using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

namespace Nucleus
{
    /// <summary>
    /// Start screen for the game
    /// </summary>
	public class MainScreen : Dialog
	{

		#region Constants
		/// <summary>
        /// width of a menu button
        /// </summary>
		const int controlWidth = 131;
        /// <summary>
        /// height of a menu button
        /// </summary>
		const int controlHeight = 49;
        /// <summary>
        /// amount of space between items
        /// </summary>
		const int controlSpacing = 7;
        /// <summary>
        /// total number of menu buttons
        /// </summary>
		const int numButtons = 7;
		#endregion

        
		Sprite logoSprite;
		Texture logoTexture;		
		Vector3 logoCenter;
		Vector3 logoPosition;
		Microsoft.DirectX.Direct3D.Font menuFont;


		#region Constructor
		/// <summary>
		/// Runs before any device exists, so it only adds buttons 1 to 7; OnResetDevice places them.
		/// </summary>
		public MainScreen( Framework sampleFramework ) : base( sampleFramework )
		{
			string[] names = { "New Game", "Continue", "Select Level", "Arcade Mode", "Instructions", "Credits", "Quit" };
			for( int i = 0; i < numButtons; ++i )
			{
				AddButton( i + 1, names[i], 0, 0, controlWidth, controlHeight );
			}
		}
		#endregion

		/// <summary>
		/// Lays the buttons out in a centred column between the logo and the credit line, and
		/// makes the sprite and font for the new device.
		/// </summary>
		public void OnResetDevice( DeviceEventArgs e )
		{
			SurfaceDescription desc = e.BackBufferDescription;

			//main dialog
			SetLocation(0, 0);
			SetSize(desc.Width, desc.Height);

			// The column ends 4 pixels above the credit line's top; at 480 high it starts at 66,
			// just under the 64-pixel logo.
			int buttonX = desc.Width/2 - controlWidth/2;
			int buttonY = desc.Height - 25 - 4 - numButtons*(controlHeight + controlSpacing) + controlSpacing;
			for( int i = 0; i < numButtons; ++i )
			{
				GetButton( i + 1 ).SetLocation( buttonX, buttonY + i*(controlHeight + controlSpacing) );
			}

			logoSprite = new Sprite( e.Device );
			menuFont = new Microsoft.DirectX.Direct3D.Font( e.Device, new System.Drawing.Font( "Arial", 9 ) );
		}

		/// <summary>
		/// Loads the logo and centres it at the top of the screen.
		/// </summary>
		public void InitTextures( Device device )
		{
			logoTexture = TextureLoader.FromFile( device, GameEngine.MediaPath + @"textures\logo.png" );
			logoCenter = new Vector3( 128, 32, 0 );
			logoPosition = new Vector3( device.Viewport.Width/2, 33, 0 );
		}

		#region Draw and Dispose
		/// <summary>
        /// Draws the logo, the credit line, and then the dialog and its controls.
		/// </summary>
		///<remarks>
		/// <para>The time span between the last Draw call and the current is needed to animate the controls.</para>
		/// </remarks>
		/// <example>
		/// <para>This example renders the dialog:</para>
		/// <code>
		/// // In the render function
		/// dlg.Draw( device, elapsedTime );
		/// //... draw other objects ...
		/// </code>
		/// </example>
		public void Draw( Device device, float elapsedTime )
		{	
			// The logo and credit line share one alpha-blended sprite batch. OnRender runs after
			// it, so the dialog controls draw on top.
			logoSprite.Begin(SpriteFlags.AlphaBlend  );
			logoSprite.Draw( logoTexture, Rectangle.Empty, logoCenter,
				logoPosition, Color.White );
			// A zero-size rectangle with Center and NoClip centres the text on a point. That point
			// is the viewport's horizontal middle, 25 pixels above the bottom.
			menuFont.DrawText( logoSprite, "Created by Sam Carter.  © 2005 Blue Lantern Games.", new Rectangle( device.Viewport.Width/2, device.Viewport.Height-25,0,0), DrawTextFormat.Center | DrawTextFormat.NoClip, Color.LightGray );
			logoSprite.End();
			OnRender( elapsedTime );
		}

		~MainScreen()
		{
			Dispose();
		}
		/// <summary>
		/// Because of new, this only runs through a MainScreen reference, not a Dialog one.
		/// SuppressFinalize keeps the finalizer from disposing a second time.
		/// </summary>
		public new void Dispose()
		{
			System.GC.SuppressFinalize( this );
			if( logoTexture != null )
			{
				logoTexture.Dispose();
			}
			logoTexture = null;			
			if( menuFont != null )
			{
				menuFont.Dispose();
			}
			menuFont = null;
			if( logoSprite != null )
			{
				logoSprite.Dispose();
			}
			logoSprite = null;
			
		}
		#endregion
	}
}
