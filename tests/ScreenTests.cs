/*
 * Drives the one shared GameEngine as a player would: it clicks buttons at the centres of their
 * laid-out bounds, presses Escape and runs frames of fixed length. It reads and writes the
 * engine's private fields by reflection to stage and check state. Because the engine persists
 * between tests, each test starts with AtMenu. The faked profile level is put back right after the
 * click that uses it. Pausing needs a loaded level, so most tests start one with New Game before
 * pressing Escape. The Tip test uses only the device.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Xunit;

namespace Nucleus.Tests
{
	/// <summary>
	/// The menu screens, driven through the window as a player would.
	/// </summary>
	public class ScreenTests
	{
		static GameEngine Engine
		{
			get { return Game.Engine; }
		}

		/// <summary>
		/// Reads one of the engine's private bool fields, such as the flag for each screen.
		/// </summary>
		static bool Flag(string field)
		{
			return Game.Private<bool>(Engine, field);
		}

		/// <summary>
		/// Writes a private instance field of GameEngine by reflection. A misspelt name makes
		/// GetField return null, so SetValue then throws.
		/// </summary>
		static void Set(string field, object value)
		{
			typeof(GameEngine).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Engine, value);
		}

		/// <summary>
		/// Null whenever no level is loaded.
		/// </summary>
		static Level CurrentLevel
		{
			get { return Game.Private<Level>(Engine, "currentLevel"); }
		}

		/// <summary>
		/// Starts the game if needed and shows the main menu with no level loaded and the clock running.
		/// </summary>
		static void AtMenu()
		{
			Game.Start();
			// The other screens are switched off before the menu is switched on, so only one
			// screen shows. A null level makes Continue behave as it does in a fresh game.
			Set("isSelectScreenShowing", false);
			Set("isInstructionsShowing", false);
			Set("isCreditsShowing", false);
			Set("isMainMenuShowing", true);
			Set("currentLevel", null);
			// A previous test may have left the timer stopped after Escape, so it is restarted
			// here.
			Game.Framework.Pause(false, false);
		}

		/// <summary>
		/// Pretends the profile has reached level 3 (the file keeps its value); Set back after use.
		/// </summary>
		static int ReachLevelThree()
		{
			int reached = Game.Private<int>(Engine, "profileLevelReached");
			Set("profileLevelReached", 3);
			return reached;
		}

		/// <summary>
		/// Clicks the middle of a dialog's control, as placed by its screen.
		/// </summary>
		static void ClickControl(Dialog dialog, int id)
		{
			// For example, bounds at (100, 200) of size 140 by 30 give a click at (170, 215).
			Rectangle r = Game.Private<Rectangle>(dialog.GetButton(id), "Bounds");
			Game.Click(r.X + r.Width / 2, r.Y + r.Height / 2);
		}

		[Fact]
		public void StartShowsTheMenuInANucleusWindow()
		{
			AtMenu();
			Assert.Equal("Nucleus", Game.Framework.Window.Text);
			Assert.Equal(new Size(640, 480), Game.Framework.Window.ClientSize);
			string profile = File.ReadAllLines(GameEngine.MediaPath + "PlayerProfile.dat")[0];
			// A profile line such as "Highest_Level_Reached\t:2" splits at the colon, and its
			// second part parses to 2.
			Assert.Equal(int.Parse(profile.Split(':')[1]), Game.Private<int>(Engine, "profileLevelReached"));

			// Seven buttons, once each although the menu was laid out twice, in a column between
			// the logo (down to y 65) and the credit line (from y 455).
			string[] names = { "New Game", "Continue", "Select Level", "Arcade Mode", "Instructions", "Credits", "Quit" };
			System.Collections.IList controls = (System.Collections.IList)typeof(Dialog).GetField("controls", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Engine.mainScreen);
			Assert.Equal(7, controls.Count);
			for (int i = 0; i < 7; i++)
			{
				// Button ids run 1 to 7 in menu order. Other tests click them by these ids: 1 New
				// Game, 2 Continue, 3 Select Level, 5 Instructions, 6 Credits, 7 Quit.
				Assert.Equal(names[i], Game.Private<string>(Engine.mainScreen.GetButton(i + 1), "Text"));
				Rectangle r = Game.Private<Rectangle>(Engine.mainScreen.GetButton(i + 1), "Bounds");
				Assert.True(r.Top > 65 && r.Bottom < 455 && r.Left >= 0 && r.Right <= 640, r.ToString());
			}

			// The logo is drawn at the top centre.
			Game.Frames(1, 0.02f);
			Assert.Equal(Color.FromArgb(42, 74, 138).ToArgb(), Game.Device.BackBuffer.GetPixel(320, 10).ToArgb());
		}

		[Fact]
		public void NewGameLoadsLevelOneWithGetReadyGoAndItsTip()
		{
			AtMenu();
			ClickControl(Engine.mainScreen, 1);
			Assert.False(Flag("isMainMenuShowing"));
			Assert.Equal(1, Game.Private<int>(CurrentLevel, "levelID"));
			Assert.True(Flag("isLoadingLevel"));
			Assert.NotNull(Game.Private<Tip>(CurrentLevel, "tip"));
			// 45 frames of 0.05 s is 2.25 s and the level is still loading. After 15 more frames,
			// 3 s in all, it has finished, so the intro ends between those times.
			Game.Frames(45, 0.05f);
			Assert.True(Flag("isLoadingLevel"));
			Game.Frames(15, 0.05f);
			Assert.False(Flag("isLoadingLevel"));
		}

		[Fact]
		public void AWonLevelLeadsToTheNextAndALostOneBackToTheMenu()
		{
			AtMenu();
			ClickControl(Engine.mainScreen, 1);
			Game.Frames(60, 0.05f);
			Level won = CurrentLevel;
			// Setting three combos meets the win condition without any play.
			typeof(Level).GetField("numberOfCombos", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(won, 3);
			Game.Frames(45, 0.05f);
			Assert.True(won.IsGameWon);
			// Half a second after the win, the next level has replaced the old one, the old text
			// sprite has been released and the profile file has been rewritten.
			Game.Frames(10, 0.05f);
			Assert.Equal(2, Game.Private<int>(CurrentLevel, "levelID"));
			Assert.Null(Game.Private<Sprite>(won, "textSprite"));
			Assert.Equal("Highest_Level_Reached\t:2", File.ReadAllLines(GameEngine.MediaPath + "PlayerProfile.dat")[0]);

			// A very large elapsed time forces the clock to run out. Within 4.75 s the level is
			// over and not won.
			typeof(Level).GetField("elapsedTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CurrentLevel, 1000.0f);
			Game.Frames(95, 0.05f);
			Assert.True(CurrentLevel.IsGameOver && !CurrentLevel.IsGameWon);
			Game.Frames(10, 0.05f);
			Assert.Null(CurrentLevel);
			Assert.True(Flag("isMainMenuShowing"));
		}

		[Fact]
		public void EscapePausesToTheMenuAndEscapeAgainResumes()
		{
			AtMenu();
			ClickControl(Engine.mainScreen, 1);
			Game.Frames(5, 0.05f);
			Game.Key(Keys.Escape);
			Assert.True(Flag("isMainMenuShowing"));
			Assert.True(FrameworkTimer.IsStopped);
			TimeSpan left = Game.Private<TimeSpan>(CurrentLevel, "timeLeft");
			// Two seconds of frames leave timeLeft unchanged while the timer is stopped.
			Game.Frames(40, 0.05f);
			Assert.Equal(left, Game.Private<TimeSpan>(CurrentLevel, "timeLeft"));

			Game.Key(Keys.Escape);
			Assert.False(Flag("isMainMenuShowing"));
			Assert.False(FrameworkTimer.IsStopped);
			Game.Frames(40, 0.05f);
			Assert.True(Game.Private<TimeSpan>(CurrentLevel, "timeLeft") < left);
		}

		[Fact]
		public void ContinueWithNoLevelLoadsTheHighestLevelReached()
		{
			AtMenu();
			int reached = ReachLevelThree();
			ClickControl(Engine.mainScreen, 2);
			// The real value is put back before any assert, so a failing assert cannot leave the
			// faked level 3 behind.
			Set("profileLevelReached", reached);
			Assert.False(Flag("isMainMenuShowing"));
			Assert.Equal(3, Game.Private<int>(CurrentLevel, "levelID"));
		}

		[Fact]
		public void SelectLevelAfterAPauseLoadsThePickedLevelAndRunsIt()
		{
			AtMenu();
			int reached = ReachLevelThree();
			ClickControl(Engine.mainScreen, 1);
			Game.Key(Keys.Escape);
			Assert.True(FrameworkTimer.IsStopped);

			ClickControl(Engine.mainScreen, 3);
			Assert.True(Flag("isSelectScreenShowing"));
			LevelSelectScreen select = Game.Private<LevelSelectScreen>(Engine, "levelSelectScreen");
			// Level buttons use ids 101 and up, one per level, with 102 for level 2. With level 3
			// reached, 103 exists and 104 does not. Id 100 is the play button.
			Assert.NotNull(select.GetRadioButton(103));
			Assert.Null(select.GetButton(104));
			Game.Frames(1, 0.05f);
			// A device reset keeps the play button where the screen placed it.
			Rectangle play = Game.Private<Rectangle>(select.GetButton(100), "Bounds");
			SurfaceDescription size = new SurfaceDescription();
			size.Width = 640;
			size.Height = 480;
			// Calls the private OnResetDevice directly with a 640 by 480 surface to act as a
			// device reset.
			typeof(GameEngine).GetMethod("OnResetDevice", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Engine, new object[] { Game.Framework, new DeviceEventArgs(Game.Device, size) });
			Assert.Equal(play, Game.Private<Rectangle>(select.GetButton(100), "Bounds"));
			ClickControl(select, 102);
			Assert.Equal(2, select.SelectedLevel);
			ClickControl(select, 100);
			Set("profileLevelReached", reached);

			Assert.False(Flag("isSelectScreenShowing"));
			Assert.Equal(2, Game.Private<int>(CurrentLevel, "levelID"));
			// Playing a level picked from a paused game restarts the timer.
			Assert.False(FrameworkTimer.IsStopped);
			TimeSpan left = Game.Private<TimeSpan>(CurrentLevel, "timeLeft");
			Game.Frames(40, 0.05f);
			Assert.True(Game.Private<TimeSpan>(CurrentLevel, "timeLeft") < left);

			// Escape on the select screen goes back to the menu, the level staying paused.
			Game.Key(Keys.Escape);
			ClickControl(Engine.mainScreen, 3);
			// The first Escape pauses the running level, Select Level opens the screen, and the
			// second Escape leaves it.
			Game.Key(Keys.Escape);
			Assert.True(Flag("isMainMenuShowing"));
			Assert.False(Flag("isSelectScreenShowing"));
			Assert.True(FrameworkTimer.IsStopped);
		}

		[Fact]
		public void InstructionsTurnTheirPagesOnClicksThenReturnToTheMenu()
		{
			// Opened from the menu of a paused level.
			AtMenu();
			ClickControl(Engine.mainScreen, 1);
			Game.Key(Keys.Escape);
			ClickControl(Engine.mainScreen, 5);
			Assert.True(Flag("isInstructionsShowing"));
			Instructions instructions = Game.Private<Instructions>(Engine, "instructions");
			InstructionText text = Game.Private<InstructionText>(instructions, "text");
			int pages = 0;
			// A frame runs before and after each click so the click is handled and the page
			// redrawn. The 10-page cap makes a screen that never closes fail instead of looping.
			while (Flag("isInstructionsShowing"))
			{
				string page = text.Text;
				Game.Frames(1, 0.05f);
				Game.Click(320, 240);
				Game.Frames(1, 0.05f);
				Assert.True(++pages <= 10);
				if (Flag("isInstructionsShowing"))
				{
					Assert.NotEqual(page, text.Text);
				}
			}
			Assert.True(pages >= 3);
			Assert.True(Flag("isMainMenuShowing"));
		}

		/// <summary>
		/// Runs frames until the menu shows again; returns the seconds it took.
		/// </summary>
		static float FramesUntilMenu()
		{
			float time = 0;
			// Gives up after 120 s of frame time; the assert after the loop then fails.
			while (!Flag("isMainMenuShowing") && time < 120)
			{
				Game.Frames(1, 0.05f);
				time += 0.05f;
			}
			Assert.True(Flag("isMainMenuShowing"));
			return time;
		}

		[Fact]
		public void CreditsRunToTheirEndOrEscapeBackToTheMenu()
		{
			// Opened from the menu of a paused level.
			AtMenu();
			ClickControl(Engine.mainScreen, 1);
			Game.Key(Keys.Escape);
			ClickControl(Engine.mainScreen, 6);
			Assert.True(Flag("isCreditsShowing"));
			// Left alone, the credits run for more than 10 s.
			Assert.True(FramesUntilMenu() > 10);

			ClickControl(Engine.mainScreen, 6);
			// After one second of a second showing, Escape ends it early.
			Game.Frames(20, 0.05f);
			Game.Key(Keys.Escape);
			Assert.True(Flag("isMainMenuShowing"));
			Assert.False(Flag("isCreditsShowing"));
		}

		[Fact]
		public void WinningLevelTwentyShowsTheEndingCreditsThenTheMenu()
		{
			AtMenu();
			Set("levelNumber", 20);
			// Stages a finished final level directly instead of playing to it.
			Set("currentLevel", new Level(20, Game.Device, Game.Device.Transform.View, Game.Device.Transform.Projection, Engine.sounds));
			Set("isMainMenuShowing", false);
			Set("winningLevelTime", 3.0f);
			typeof(Level).GetField("isGameWon", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CurrentLevel, true);
			// Both flags are set so the next frame treats the level as over and won, which opens
			// the ending credits.
			typeof(Level).GetField("isGameOver", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CurrentLevel, true);
			Game.Frames(1, 0.05f);
			Assert.True(Flag("isCreditsShowing"));
			Credits credits = Game.Private<Credits>(Engine, "credits");
			Assert.True(credits.EndGame);

			// The logo and the last two lines fade out before the menu returns.
			FramesUntilMenu();
			Assert.Equal(0, Game.Private<int>(credits, "logoAlpha"));
			System.Collections.ArrayList lines = Game.Private<System.Collections.ArrayList>(credits, "creditText");
			Assert.Equal(0.0f, ((CreditText)lines[lines.Count - 1]).TextAlpha);
			// The third line from the end is the one just before the last two, and it stays fully
			// opaque.
			Assert.Equal(255.0f, ((CreditText)lines[lines.Count - 3]).TextAlpha);
		}

		[Fact]
		public void QuitClosesTheWindow()
		{
			AtMenu();
			bool closing = false;
			// Cancelling the close records the request but keeps the shared window open for later
			// tests.
			FormClosingEventHandler keepOpen = delegate(object sender, FormClosingEventArgs e)
			{
				closing = true;
				e.Cancel = true;
			};
			Game.Framework.Window.FormClosing += keepOpen;
			try
			{
				ClickControl(Engine.mainScreen, 7);
			}
			finally
			{
				Game.Framework.Window.FormClosing -= keepOpen;
				// Clearing both closing flags in finally keeps later tests running even if the
				// click throws.
				Set("canClose", false);
				typeof(Framework).GetField("isClosing", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game.Framework, false);
			}
			Assert.True(closing);
		}

		[Fact]
		public void TipRisesShowsItsNoteAndFallsBack()
		{
			Game.Start();
			Tip tip = new Tip("Get a Combo by smashing same-colored particles together!", Game.Device);
			// The top edge sits 64 above tipPosition's Y. The tip is 128 tall, as the later check
			// of highest + 128 against 480 shows.
			Func<float> top = delegate { return Game.Private<Microsoft.DirectX.Vector3>(tip, "tipPosition").Y - 64; };
			Assert.True(top() >= 480);
			float highest = top();
			float brightest = 0;
			// Up to 400 updates of 0.05 s, or 20 s, are allowed for the tip to finish.
			for (int i = 0; i < 400 && !tip.DeleteMe; i++)
			{
				tip.Update(0.05f);
				highest = Math.Min(highest, top());
				brightest = Math.Max(brightest, Game.Private<Color>(tip, "textColor").A);
			}
			Assert.True(tip.DeleteMe);
			// At its highest the tip stays wholly on the 480-pixel screen.
			Assert.True(highest >= 0 && highest + 128 <= 480, highest.ToString());
			Assert.Equal(255, brightest);
			Assert.True(top() >= 480);
			tip.Dispose();

			// A long frame overshoots the fade-in; a short one then starts the fade-out.
			tip = new Tip("Get a Chain!", Game.Device);
			foreach (float elapsed in new float[] { 3, 1, 1.1f, 3, 0.01f })
				tip.Update(elapsed);
			// After the frames of 3, 1, 1.1, 3 and 0.01 s, the text alpha is 252.
			Assert.Equal(252, Game.Private<Color>(tip, "textColor").A);
			tip.Dispose();
		}
	}
}
