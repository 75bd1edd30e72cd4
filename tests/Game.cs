using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nucleus.Tests
{
	/// <summary>
	/// Starts the game as GameEngine.Main joins it, without the blocking message loop, so that
	/// tests drive its frames, mouse and keys. The game starts from a profile at level 1, whatever
	/// the player has reached, and the player's profile is put back when the tests end.
	/// </summary>
	public static class Game
	{
		public static Framework Framework;
		public static GameEngine Engine;
		static float totalTime;

		public static Device Device
		{
			get { return Framework.Device; }
		}

		public static void Start()
		{
			if (Engine != null)
				return;
			string profilePath = GameEngine.MediaPath + "PlayerProfile.dat";
			string profile = File.ReadAllText(profilePath);
			AppDomain.CurrentDomain.ProcessExit += delegate { File.WriteAllText(profilePath, profile); };
			File.WriteAllText(profilePath, "Highest_Level_Reached\t:1" + profile.Substring(profile.IndexOf('\n')));

			Framework = new Framework();
			Engine = new GameEngine(Framework);
			Framework.Disposing += (EventHandler)Handler(typeof(EventHandler), "OnDestroyDevice");
			Framework.DeviceLost += (EventHandler)Handler(typeof(EventHandler), "OnLostDevice");
			Framework.DeviceCreated += (DeviceEventHandler)Handler(typeof(DeviceEventHandler), "OnCreateDevice");
			Framework.DeviceReset += (DeviceEventHandler)Handler(typeof(DeviceEventHandler), "OnResetDevice");
			Framework.IsNotifiedOnMouseMove = true;
			Framework.SetWndProcCallback(new WndProcCallback(Engine.OnMsgProc));
			Framework.SetCallbackInterface(Engine);
			Framework.IsOverridingFullScreen = true;
			Framework.SetCursorSettings(true, true);
			Framework.Initialize(false, false, true);
			Framework.CreateWindow(GameEngine.GameName);
			Framework.Window.KeyDown += (KeyEventHandler)Handler(typeof(KeyEventHandler), "OnKeyDown");
			Framework.Window.MouseMove += (MouseEventHandler)Handler(typeof(MouseEventHandler), "OnMouseMove");
			Framework.Window.MouseDown += (MouseEventHandler)Handler(typeof(MouseEventHandler), "OnMouseDown");
			Framework.Window.MouseUp += (MouseEventHandler)Handler(typeof(MouseEventHandler), "OnMouseUp");
			Framework.CreateDevice(0, true, 640, Constants.game_height, Engine);
			typeof(GameEngine).GetMethod("InitializeMenus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Engine, new object[] { Framework.Device });
			Engine.sounds = new SoundEngine(Framework.Window);
		}

		static Delegate Handler(Type type, string name)
		{
			return Delegate.CreateDelegate(type, Engine, typeof(GameEngine).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance));
		}

		/// <summary>
		/// Runs count frames as the framework's loop does.
		/// </summary>
		public static void Frames(int count, float elapsed)
		{
			for (int i = 0; i < count; i++)
			{
				totalTime += elapsed;
				Engine.OnFrameMove(Device, totalTime, elapsed);
				Engine.OnFrameRender(Device, totalTime, elapsed);
			}
		}

		/// <summary>
		/// Hands a mouse message to the window as the message loop would: the framework gives it
		/// to the game's callback first, then the form raises its mouse events.
		/// </summary>
		public static void Mouse(NativeMethods.WindowMessage msg, int x, int y)
		{
			IntPtr button = (IntPtr)(msg == NativeMethods.WindowMessage.LeftButtonUp ? 0 : 1);
			Message m = Message.Create(Framework.Window.Handle, (int)msg, button, (IntPtr)(x | (y << 16)));
			typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Framework.Window, new object[] { m });
		}

		public static void Click(int x, int y)
		{
			Mouse(NativeMethods.WindowMessage.LeftButtonDown, x, y);
			Mouse(NativeMethods.WindowMessage.LeftButtonUp, x, y);
		}

		public static void Key(Keys key)
		{
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Framework.Window, new object[] { new KeyEventArgs(key) });
		}

		public static T Private<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}
	}
}
