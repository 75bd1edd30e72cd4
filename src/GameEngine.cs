using System;
using System.Drawing;
using Microsoft.DirectX;
using System.IO;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Nucleus{
	
	/// <summary>
	/// Owns the whole screen state machine: at most one of the main menu, level select,
	/// instructions or credits flags should be set, and when none is set the current level is
	/// played and drawn.
	/// </summary>
	public class GameEngine : IFrameworkCallback, IDeviceCreation
	{

		#region CONSTANTS
		//--------------------------------------------
		public const string					GameName = "Nucleus";
		/// <summary>
		/// Relative to the executable folder, so the media and the player profile are looked up two
		/// directories above the build output.
		/// </summary>
		public static readonly string		MediaPath = Application.StartupPath + @"\..\..\Media\";

		// A default camera view
		static readonly Vector3				CameraDefaultLocation	= new Vector3( 0, 0, 215 );
		static readonly Vector3				CameraDefaultLookAtLocation	= new Vector3( 0, 0, 0 );
		static readonly Vector3				CameraUp				= new Vector3( 0, 1, 0);

		/// <summary>
		/// Seconds the "Level Complete!" text stays up before the next level loads.
		/// </summary>
		const float							ShowWinningTime = 2.5f;
		/// <summary>
		/// Seconds the "Game Over!!" text stays up before returning to the main menu.
		/// </summary>
		const float							ShowLosingTime = 5.0f;
		const float							MaximumSpeed = 30.0f;

		#endregion
		// MATRICIES
		Matrix view;				// The rendering engines View Matrix
		Matrix projection;			// The render engines Projection Matrix
		Matrix world = Matrix.Identity;	// The world matrix

		// Eventhandler
		Framework sampleFramework = null;	// Framework class

		// GameEngine Flags
		bool canClose = false;		// flag used when quiting the game

		// Level variables
		int profileLevelReached;
		/// <summary>
		/// Read from and written back to the profile file; only carried through on save, since
		/// nothing shown updates it.
		/// </summary>
		int profileSandboxScore;

		bool isLoadingLevel = false;
		float loadingLevelTime = 0.0f;	// time elapsed while showing 'Get Ready!' until 'GO!'
		float winningLevelTime = 0.0f;	// time elapsed while showing 'Level Complete!'
		
		/// <summary>
		/// Zero selects the sandbox (free-play) level; 1 and above are numbered levels.
		/// </summary>
		int levelNumber = 1;			// number of the level being listened
		Level currentLevel = null;		// the current Level being played
		
		// Misc
		Microsoft.DirectX.Direct3D.Font startFont = null;			// Font object used to display "GO!" and "Get Ready!"
		
		// Graphical Elements
		public MainScreen mainScreen = null;
		bool isMainMenuShowing = true;

		private LevelSelectScreen levelSelectScreen = null;
		private bool isSelectScreenShowing = false;

		private Instructions instructions = null;
		private bool isInstructionsShowing = false;

		private Credits credits = null;
		private bool isCreditsShowing = false;

		//Sound Elements
		public SoundEngine sounds = null;



		//-----------------------------------
		// This is the main class constructor
		//-----------------------------------
		public GameEngine(Framework f){
			this.sampleFramework = f;
			mainScreen = new MainScreen(this.sampleFramework);
		}
	
		//-----------------------------
		// Checks to see if the device is acceptable
		//-----------------------------
		public bool IsDeviceAcceptable(Caps caps, Format adapterFormat, Format backBufferFormat, bool windowed){
				
			// Rejects adapters that cannot blend after the pixel shader on textures in this back
			// buffer format.
			if (!Manager.CheckDeviceFormat(caps.AdapterOrdinal, caps.DeviceType, adapterFormat, Usage.QueryPostPixelShaderBlending, ResourceType.Textures, backBufferFormat)){
				return false;
			}
			


			// Reject the device if lighting is not supported
			if (caps.MaxActiveLights == 0) {
				return false;
			}

			return true;
		}
		
		//-----------------------------
		// Modifies the device settings
		//-----------------------------
		public void  ModifyDeviceSettings(DeviceSettings settings, Caps caps){
						
			// If device doesn't support HW T&L or doesn't support 1.1 vertex
			// shaders in HW then switch to SWVP.
			if ((caps.DeviceCaps.SupportsHardwareTransformAndLight == false) || (caps.VertexShaderVersion < new Version(1, 1))) {
				// Software processing is chosen when either hardware T&L or 1.1 vertex shaders are
				// missing.
				settings.BehaviorFlags = CreateFlags.SoftwareVertexProcessing;
			} else {
				settings.BehaviorFlags = CreateFlags.HardwareVertexProcessing;
			}

			// Enable PUREDEVICE if possible
			if (caps.DeviceCaps.SupportsPureDevice && ((settings.BehaviorFlags & CreateFlags.HardwareVertexProcessing) != 0)) {
				// A pure device is only requested together with hardware vertex processing.
				settings.BehaviorFlags = settings.BehaviorFlags | CreateFlags.PureDevice;
			}
			
		}
		
		
		//-----------------------------
		// called when the frameworks device is created succesfully
		//-----------------------------
		private void OnCreateDevice(object sender, DeviceEventArgs e){
			// Get the user profile
			StreamReader readProfile = new StreamReader(MediaPath + "PlayerProfile.dat");
			string[] words;
			// The profile must have at least two lines of the form "name:number"; a missing line
			// or colon throws here, and the value after the colon must parse as an integer.
			words = readProfile.ReadLine().Split(':');
			profileLevelReached = Convert.ToInt32(words[1]);
			words = readProfile.ReadLine().Split(':');
			profileSandboxScore = Convert.ToInt32(words[1]);
			readProfile.Close();

			// Create the font
			startFont = new Microsoft.DirectX.Direct3D.Font(e.Device, new System.Drawing.Font("Impact", 64));
			
			// Create the main menu screen
			mainScreen.OnResetDevice(e);
			// Button ids 1 to 7 must match the ids MainScreen gives its buttons. These handlers
			// are attached on each device creation, so a second creation would attach them again.
			mainScreen.GetButton(1).Click += new EventHandler(OnNewGame);
			mainScreen.GetButton(2).Click += new System.EventHandler(OnContinueGame);
			mainScreen.GetButton(3).Click += new System.EventHandler(OnSelectLevel);
			mainScreen.GetButton(4).Click += new System.EventHandler(OnArcadeMode);
			mainScreen.GetButton(5).Click += new System.EventHandler(OnInstructions);
			mainScreen.GetButton(6).Click += new System.EventHandler(OnCredits);
			mainScreen.GetButton(7).Click += new System.EventHandler(OnMainQuit);
		}
	

		//-----------------------------
		// called when adding textures to menus
		//-----------------------------
		void InitializeMenus(Device device){
			mainScreen.InitTextures(device);
		}
		
		//-----------------------------
		// called when frameworks device is reset
		//-----------------------------
		private void OnResetDevice(object sender, DeviceEventArgs e){
			SurfaceDescription d = e.BackBufferDescription;
	
			// Setup the camera's projection parameters
			float aspectRatio = (float)d.Width / d.Height;			
			// Quarter-pi field of view with a very large far plane; at 640x480 the aspect ratio is
			// 1.333.
			projection = e.Device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI/4, aspectRatio, 0.1f, 1000000.0f);
			
			// Setup the camera
			view = e.Device.Transform.View = Matrix.LookAtLH(CameraDefaultLocation, CameraDefaultLookAtLocation, CameraUp);

			// Turn on lights used on models to render with
			e.Device.Lights[0].DiffuseColor = new ColorValue(1, 1, 1, 1);
			// Directional light direction: cos and sin of pi/4 are about 0.707, giving roughly
			// (-80.7, 60.7, -100).
			e.Device.Lights[0].Position = new Vector3(-10+ (-100*(float)Math.Cos((float)System.Math.PI/4)),-10+ (100*(float)Math.Sin((float)System.Math.PI/4)),-100);
			e.Device.Lights[0].Type = LightType.Directional;
			e.Device.Lights[0].Enabled = true;

			// Setup texture filtering mode
			Caps cc = sampleFramework.DeviceCaps;
			// Each filter falls back from anisotropic to linear, and stays at the device default
			// if neither is supported.
			if (cc.TextureFilterCaps.SupportsMinifyAnisotropic){
				e.Device.SamplerState[0].MinFilter = TextureFilter.Anisotropic;
			} else if (cc.TextureFilterCaps.SupportsMinifyLinear){
				e.Device.SamplerState[0].MinFilter = TextureFilter.Linear;
			}
			if (cc.TextureFilterCaps.SupportsMagnifyAnisotropic){
				e.Device.SamplerState[0].MagFilter = TextureFilter.Anisotropic;
			} else if (cc.TextureFilterCaps.SupportsMagnifyLinear){
				e.Device.SamplerState[0].MagFilter = TextureFilter.Linear;
			}
			if (cc.TextureFilterCaps.SupportsMipMapLinear){
				e.Device.SamplerState[0].MipFilter = TextureFilter.Linear;
			}

			// Only the screen currently shown is reset, so screens created later must set
			// themselves up on construction.
			if (isMainMenuShowing)
				mainScreen.OnResetDevice(e);
			if (isSelectScreenShowing)
				levelSelectScreen.OnResetDevice(e);

			// Restore the font
			startFont.OnResetDevice();
		}
		
		//-----------------------------
		// called when frameworks device is lost
		//-----------------------------
		private void OnLostDevice(object sender, EventArgs e){
			if (startFont != null){
				startFont.OnLostDevice();
			}
		}

		//-----------------------------
		// called when frameworks device is destroyed
		//-----------------------------
		private void OnDestroyDevice(object sender, EventArgs e){
			if(mainScreen != null)
				mainScreen.Dispose();
			if (startFont != null){
				startFont.Dispose();
				startFont = null;
			}
			if (currentLevel != null){
				currentLevel.Dispose();
			}

			CoreParticle.Cleanup();
		}
		
		void LoadCurrentLevel(){

			// Write to the profile
			if (levelNumber > profileLevelReached){
				profileLevelReached = levelNumber;
				StreamWriter newProfile = new StreamWriter(MediaPath + "PlayerProfile.dat", false);
				newProfile.WriteLine("Highest_Level_Reached\t:" + levelNumber.ToString());
				newProfile.WriteLine("Sandbox_High_Score\t:"+profileSandboxScore.ToString());
				newProfile.WriteLine("Master_Levels_Unlocked\t:false");
				newProfile.Close();
			}

			// Turn off menu music
			sounds.StopTheMusic();
			int songNum;	// the number of the soundtrack

			// Load Level
			if (currentLevel != null){
				currentLevel.Dispose();
			}
			if (levelNumber > 0){
				// Levels cycle through soundtracks 0 to 5, e.g. level 7 uses track 1.
				songNum = levelNumber%6;
				sounds.ChangeSoundtrack(songNum);
				currentLevel = new Level(levelNumber, sampleFramework.Device, view, projection, sounds);
			}
			else{	// Load sand box
				Random rand = new Random();
				// Sandbox picks any soundtrack from 0 to 6.
				songNum = rand.Next(7);
				sounds.ChangeSoundtrack(songNum);
				currentLevel = new Level(sampleFramework.Device, view, projection, sounds);
			}
			isLoadingLevel = true;
			// Reset so the end-of-level timer of the previous level does not carry over.
			winningLevelTime = 0.0f;
		}
		
		//-----------------------------
		// called every updateloop
		//-----------------------------
		public void OnFrameMove(Device device, double appTime, float elapsedTime){
			// Paused by the framework, e.g. while the menu is shown over a running game.
			if (FrameworkTimer.IsStopped){
				return;
			}
			if (isMainMenuShowing || isSelectScreenShowing)
				return;
			if (isInstructionsShowing){
				if (instructions.DeleteMe){
					instructions.Dispose();
					instructions = null;
					isInstructionsShowing = false;
					isMainMenuShowing = true;
				}
				return;
			}
			if (isCreditsShowing){
				credits.Update(elapsedTime);
				if (credits.DeleteMe){
					credits.Dispose();
					credits = null;
					isCreditsShowing = false;
					isMainMenuShowing = true;
				}
				return;
			}
			
			// Go to Main Menu if Game Over
			if (currentLevel.IsGameOver && !currentLevel.IsGameWon && winningLevelTime > ShowLosingTime){
				// Stop the leveltheme
				sounds.StopTheMusic();
				currentLevel.Dispose();
				currentLevel = null;
				isMainMenuShowing = true;
			}
			else if (currentLevel.IsGameWon && winningLevelTime > ShowWinningTime){	// Go to next level
				// Level 20 is the final one; winning it shows the ending credits instead of
				// loading another level.
				if (levelNumber == 20){
					sounds.ChangeSoundtrack(0);
					currentLevel.Dispose();
					currentLevel = null;
					credits = new Credits(device, true);
					isCreditsShowing = true;
				}
				else if (Level.DoesLevelExist(levelNumber + 1)){
					++levelNumber;
					LoadCurrentLevel();
				}
			}
			else{
				if (currentLevel.IsGameOver){
					// The timer only runs once the level has ended, counting how long the end
					// message has been shown.
					winningLevelTime += elapsedTime;
				}
				currentLevel.Update(elapsedTime, device);
			}


		}// End of Frame Move
		
		//-----------------------------
		// called every frame
		//-----------------------------
		public void OnFrameRender(Device device, double appTime, float elapsedTime){
			
			bool renderedScene = false;
			// Clears before BeginScene so every screen starts from black.
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
			
			try{
				device.BeginScene();
				renderedScene = true;

				if (isMainMenuShowing){
					mainScreen.Draw(device, elapsedTime);
				}
				else if (isSelectScreenShowing){
					levelSelectScreen.Draw(elapsedTime);
				}
				else if (isInstructionsShowing){
					instructions.Draw(device);
				}
				else if (isCreditsShowing){
					credits.Draw(device);
				}
				else{
					RenderGameScene(device,appTime,elapsedTime);
				}
			}
			finally{
				// EndScene is only called if BeginScene ran, so an exception in it does not leave
				// an unmatched EndScene.
				if (renderedScene){
					device.EndScene();
				}
			}
		}// End OnFrameRender
		
		void RenderGameScene(Device device, double appTime, float elapsedTime){
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);

			currentLevel.Draw(device);

			int width = sampleFramework.DeviceSettings.presentParams.BackBufferWidth;
			int height = sampleFramework.DeviceSettings.presentParams.BackBufferHeight;

			if (isLoadingLevel){	// Get Ready / GO screen

				loadingLevelTime += elapsedTime;
				String s = "GO!";
				// "Get Ready!" for the first 2 seconds, then "GO!" until 2.75 seconds, after which
				// input is accepted.
				if (loadingLevelTime < 2.0f){
					s = "Get Ready!";
				}
				else if (loadingLevelTime > 2.75f){
					isLoadingLevel = false;
					loadingLevelTime = 0.0f;
				}

				// The text is centered over the whole back buffer rectangle.
				startFont.DrawText(null, s, new System.Drawing.Rectangle(Point.Empty, new Size(width, height)), DrawTextFormat.Center | DrawTextFormat.VerticalCenter | DrawTextFormat.NoClip, Color.White);				
			}
			else if ( (currentLevel != null) && (currentLevel.IsGameOver) ) {	// Level Complete / Game Over screen
				string t;
				Color c;

				if (currentLevel.IsGameWon) {
					t = "Level Complete!";
					c = Color.White;
				} else {
					t = "Game Over!!";
					c = Color.Yellow;
				}
				startFont.DrawText(null, t, new System.Drawing.Rectangle(Point.Empty, new Size(width, height)), DrawTextFormat.Center | DrawTextFormat.VerticalCenter | DrawTextFormat.NoClip, c);
			}
		}
		
		//-----------------------------
		// Called upon Mouse movement when the mouse button is down
		//-----------------------------
		void OnMouseMove(object sender, MouseEventArgs e){
				if (isMainMenuShowing || isSelectScreenShowing || isCreditsShowing || isInstructionsShowing)
				return;
			
			// Mouse input is ignored while the Get Ready/GO text is shown.
			if (isLoadingLevel == false){
				if (e.Button == MouseButtons.Left){
					currentLevel.OnMouseDrag(e.X, e.Y, sampleFramework.Device, world);
				}
			}
		}
		
		//-----------------------------
		// Called only once when the mouse button is pressed
		//-----------------------------
		void OnMouseDown(object sender, MouseEventArgs e){
		
			if (isInstructionsShowing)
			{
				instructions.OnMouseDown(sender, e);
				return;
			}
			
			// Other buttons, menus and select screen do nothing here.
			if (e.Button == MouseButtons.Left && !isMainMenuShowing && !isSelectScreenShowing)
			{
				if (isCreditsShowing)
				return;
				
				if (isLoadingLevel == false){
					currentLevel.OnMouseClick(e.X, e.Y, sampleFramework.Device, world);
				}
			}
		}
		
		//-----------------------------
		// Called when the mouse button is let go
		//-----------------------------
		void OnMouseUp(object sender, MouseEventArgs e){
			if ((e.Button == MouseButtons.Left) && !isMainMenuShowing && !isSelectScreenShowing && !isCreditsShowing)
			{
				if (isInstructionsShowing)
				return;
				
				if (isLoadingLevel == false){
					currentLevel.OnMouseUp(e.X, e.Y, sampleFramework.Device);
				}
			}

		}
		
		//-----------------------------
		// Called each time a key is pressed
		//-----------------------------
		void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e){
			// Close Level Select Screen
			if (e.KeyData == System.Windows.Forms.Keys.Escape){
				if (isSelectScreenShowing){
					levelSelectScreen.Dispose();
					levelSelectScreen = null;
					isSelectScreenShowing = false;
					isMainMenuShowing = true;
					return;
				}
			}
			// Close Credits
			if (e.KeyData == System.Windows.Forms.Keys.Escape){
				if (isCreditsShowing){
					credits.Dispose();
					isCreditsShowing = false;
					isMainMenuShowing = true;
					return;
				}
			}
			// Show/Hide Main Menu
			if (e.KeyData == System.Windows.Forms.Keys.Escape){
				// Escape only toggles the menu and pause when a level exists; otherwise the menu
				// stays up.
				if (currentLevel != null){
					if (isMainMenuShowing){ // Hide Menu, unpause the game
						sampleFramework.Pause(false, false);
						isMainMenuShowing = false;
					}
					else{	// Show Menu, pause the game
						sampleFramework.Pause(true, false);
						isMainMenuShowing = true;				
					}
				}
			}
		}
		
		//-----------------------------
		// Hook into window messages to pass them on to the menus
		//-----------------------------
		public IntPtr OnMsgProc(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing){
			// Once quitting has started, every message is swallowed so the menus no longer react.
			if (canClose){
				noFurtherProcessing = true;
				return Framework.TrueIntPtr;
			}
			// Only the visible menu gets window messages; when it consumes one, the framework is
			// told to stop processing it.
			if (isMainMenuShowing){//use return
				noFurtherProcessing = mainScreen.MessageProc(hWnd, msg, wParam, lParam);
				if (noFurtherProcessing){
					return IntPtr.Zero;
				}
			}
			else if (isSelectScreenShowing){
				noFurtherProcessing = levelSelectScreen.MessageProc(hWnd, msg, wParam, lParam);
				if (noFurtherProcessing){
					return IntPtr.Zero;
				}
			}
			return IntPtr.Zero;
		}

		//-------------------------
		// Event Handlers for Main Menu Buttons
		//-------------------------
		void OnNewGame(object sender, EventArgs e){
			isMainMenuShowing = false;
			isSelectScreenShowing = false;
			levelNumber = 1;
			loadingLevelTime = 0.0f;
			sampleFramework.Pause(false, false);

			LoadCurrentLevel();
		}
		
		void OnContinueGame(object sender, EventArgs e){
			if (currentLevel != null){ // In Game
				isMainMenuShowing = false;
				isSelectScreenShowing = false;
				sampleFramework.Pause(false, false);
			}
			else{ // Not in Game - Profile
				isMainMenuShowing = false;
				isSelectScreenShowing = false;
				// Resumes from the highest level recorded in the profile.
				levelNumber = profileLevelReached;
				LoadCurrentLevel();
			}
		}

		void OnSelectLevel(object sender, EventArgs e){
			// Show the select level menu
			if (levelSelectScreen != null){
				levelSelectScreen.Dispose();
				levelSelectScreen = null;
			}
			levelSelectScreen = new LevelSelectScreen(this.sampleFramework, profileLevelReached);
			// Button id 100 must match the play button of LevelSelectScreen.
			levelSelectScreen.GetButton(100).Click += new System.EventHandler(OnPlaySelectedLevel);
			isMainMenuShowing = false;
			isSelectScreenShowing = true;
		}
		
		void OnPlaySelectedLevel(object sender, EventArgs e){
			isMainMenuShowing = false;
			isSelectScreenShowing = false;
			levelNumber = levelSelectScreen.SelectedLevel;
			sampleFramework.Pause(false, false);
			LoadCurrentLevel();
		}
		
		void OnArcadeMode(object sender, EventArgs e){
			isMainMenuShowing = false;
			isSelectScreenShowing = false;
			levelNumber = 0;
			loadingLevelTime = 0.0f;
			sampleFramework.Pause(false, false);
			LoadCurrentLevel();
		}

		void OnInstructions(object sender, EventArgs e){
			instructions = new Instructions(sampleFramework.Device);
			isMainMenuShowing = false;
			sampleFramework.Pause(false, false);
			isInstructionsShowing = true;
		}
		
		void OnCredits(object sender, EventArgs e){
			// Credits opened from the menu use soundtrack 1; the ending credits after level 20 use
			// track 0.
			sounds.ChangeSoundtrack(1);
			credits = new Credits(sampleFramework.Device, false);
			isMainMenuShowing = false;
			sampleFramework.Pause(false, false);
			isCreditsShowing = true;
		}
		
		void OnMainQuit(object sender, EventArgs e){
			// Set before closing so OnMsgProc stops routing messages to the menus during shutdown.
			canClose = true;
			sampleFramework.CloseWindow();
		}
		
		//-----------------------------
		// Where it all begins
		//-----------------------------
		[STAThread]
		static int Main(){	
			Application.EnableVisualStyles();
			using (Framework sampleFramework = new Framework()){

				GameEngine me = new GameEngine(sampleFramework);
				
				sampleFramework.Disposing += new EventHandler(me.OnDestroyDevice);
				sampleFramework.DeviceLost += new EventHandler(me.OnLostDevice);
				sampleFramework.DeviceCreated += new DeviceEventHandler(me.OnCreateDevice);
				sampleFramework.DeviceReset += new DeviceEventHandler(me.OnResetDevice);
				// Required for the OnMouseMove drag handler to receive moves.
				sampleFramework.IsNotifiedOnMouseMove = true;
				sampleFramework.SetWndProcCallback(new WndProcCallback(me.OnMsgProc));
				// Supply 'this' object to Framework to call its static methods
				sampleFramework.SetCallbackInterface(me);

				try{
					sampleFramework.IsOverridingFullScreen = true;
					sampleFramework.SetCursorSettings(true, true);
					sampleFramework.Initialize(false, false, true);
					sampleFramework.CreateWindow(GameName);

					// Hook key board input events from the Form
					sampleFramework.Window.KeyDown += new KeyEventHandler(me.OnKeyDown);
					sampleFramework.Window.MouseMove += new MouseEventHandler(me.OnMouseMove);
					sampleFramework.Window.MouseDown += new MouseEventHandler(me.OnMouseDown);
					sampleFramework.Window.MouseUp += new MouseEventHandler(me.OnMouseUp);

					// Create the device
					sampleFramework.CreateDevice(0, true, 640, Constants.game_height, me);
					//for us, parameter 0 is because in the Device Manager, our hardware is a device 0 display adapter

					// initialization functions need to be called after creating the game window
					me.InitializeMenus(sampleFramework.Device);

					// Created after the device, while OnCreateDevice has already run; code reached
					// from device creation must not use sounds.
					me.sounds = new SoundEngine(sampleFramework.Window);

					// Loop while the game runs
					sampleFramework.MainLoop();
				}
				catch{ // Catch Exceptions here
					// Any exception ends the program with a nonzero exit code, turning 0 into 1.
					return (sampleFramework.ExitCode == 0)? 1 : sampleFramework.ExitCode;
				}

				return sampleFramework.ExitCode;
			}
		}	
	}
}
