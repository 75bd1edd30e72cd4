/*
 * Builds a full-screen dialog with one radio button per level (ids 101 upward, group 1, Level 1
 * checked) and a play button, id 100, below them. The constructor adds the controls and
 * OnResetDevice moves them for the new back buffer size using the same centring maths, so both
 * must agree on ids and spacing. SelectedLevel turns the checked radio back into a level number.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

namespace Nucleus
{
    /// <summary>
    /// Screen for selecting levels to play
    /// </summary>
	public class LevelSelectScreen : Dialog
	{

		#region Constants

		const int buttonWidth = 131;
		const int buttonHeight = 49;

		
		int controlWidth = 75;
		int controlHeight = 24;
		int controlSpacing = 3;
		int numRadioButtons = 1;
		#endregion

		
		#region Constructor
		public LevelSelectScreen(Framework sampleFramework, int levelNum):base( sampleFramework )
		{
			// Sets how many radio buttons exist; SelectedLevel and OnResetDevice loop over this
			// same count.
			numRadioButtons = levelNum;

			//main dialog
			SetLocation(0, 0);
			SetSize(sampleFramework.Device.Viewport.Width, sampleFramework.Device.Viewport.Height);

			//calculate locations and positions
			int radioButtonX = sampleFramework.Device.Viewport.Width/2 - controlWidth/2;
            int playButtonX = sampleFramework.Device.Viewport.Width / 2 - buttonWidth/2;
			// Centres the radios plus twice the button height; with 3 levels at 480 high,
			// (3*27+98)/2 = 89, so the first radio sits at 151.
			int radioButtonY = sampleFramework.Device.Viewport.Height/2 - ((numRadioButtons * (controlHeight + controlSpacing)) + buttonHeight*2)/2;
            

			//set up buttons			
			AddRadioButton( 101, 1, "Level 1", radioButtonX, radioButtonY, controlWidth, controlHeight, true  );
			int i;
			// Level 1 is added above, so this adds levels 2 up to numRadioButtons, each 27 pixels
			// lower.
			for( i = 102; i < 101 + numRadioButtons; ++i )
			{
				AddRadioButton( i, 1, "Level " + (i -100).ToString(), radioButtonX, radioButtonY += controlHeight+controlSpacing, controlWidth, controlHeight, false );
			}
			// Puts the play button 73 below the last radio, 278 in the example above.
			AddButton( 100, "Play Selected Level", playButtonX, radioButtonY+=73, buttonWidth,buttonHeight );
		}

		#endregion
		public void InitTextures(Device device)
		{
		}
		public int SelectedLevel
		{
			get
			{
				for( int i = 101; i < 101 + numRadioButtons; ++i )
				{
					if( GetRadioButton( i ).IsChecked )
						return i-100;
				}				
				// Falls back to level 1 when no radio in the range is checked.
				return 1;
			}
		}

        /// <summary>
        /// reset the radio buttons
        /// </summary>
		public void OnResetDevice( DeviceEventArgs e )
		{			
			SurfaceDescription desc = e.BackBufferDescription;

			//calculate where to place stuff
			int radioButtonX = desc.Width/2 - controlWidth/2;            
			int radioButtonY = desc.Height/2 - ((numRadioButtons * (controlHeight + controlSpacing)) + buttonHeight*2)/2;
            
			//main dialog
			SetLocation(0, 0);
			SetSize(desc.Width, desc.Height);

			//button
			GetRadioButton( 101 ).SetLocation( radioButtonX, radioButtonY );
			int i;
			for( i = 102; i < 101 + numRadioButtons; ++i )
			{
				// Uses the constructor's 27-pixel step, so the controls keep their order after a
				// resize.
				GetRadioButton( i ).SetLocation( radioButtonX, radioButtonY+=(controlHeight+controlSpacing) );
			}
			GetButton( 100 ).SetLocation( desc.Width / 2 - buttonWidth/2, radioButtonY+=73 );
		}

		/// <summary>
		/// Renders the sprites
		/// </summary>
		public void Draw( float elapsedTime )
		{	
			OnRender( elapsedTime );
		}

		~LevelSelectScreen()
		{
			Dispose();
		}
		/// <summary>
		/// Disposes the dialog
		/// </summary>
		public new void Dispose()
		{
		}
	}
}
