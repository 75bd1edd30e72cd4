// Stand-in for the sample framework: a Windows Forms window, the stand-in Device and a timed frame loop.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
	/// <summary>
	/// Handler of the DeviceCreated and DeviceReset events.
	/// </summary>
	public delegate void DeviceEventHandler(object sender, DeviceEventArgs e);

	/// <summary>
	/// Sees each window message first; setting noFurtherProcessing stops the window from handling it.
	/// </summary>
	public delegate IntPtr WndProcCallback(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing);

	/// <summary>
	/// The device and its back buffer size, passed with DeviceCreated and DeviceReset.
	/// </summary>
	public class DeviceEventArgs : EventArgs
	{
		public readonly Device Device;
		public readonly SurfaceDescription BackBufferDescription;

		public DeviceEventArgs(Device device, SurfaceDescription backBufferDescription)
		{
			Device = device;
			BackBufferDescription = backBufferDescription;
		}
	}

	/// <summary>
	/// The settings the device is created with; ModifyDeviceSettings may change them.
	/// </summary>
	public class DeviceSettings
	{
		public PresentParameters presentParams = new PresentParameters();
		public CreateFlags BehaviorFlags { get; set; }
	}

	/// <summary>
	/// Called once a frame: first to move, then to draw.
	/// </summary>
	public interface IFrameworkCallback
	{
		void OnFrameMove(Device device, double appTime, float elapsedTime);
		void OnFrameRender(Device device, double appTime, float elapsedTime);
	}

	/// <summary>
	/// Asked while the device is being created.
	/// </summary>
	public interface IDeviceCreation
	{
		bool IsDeviceAcceptable(Caps caps, Format adapterFormat, Format backBufferFormat, bool windowed);
		void ModifyDeviceSettings(DeviceSettings settings, Caps caps);
	}

	public static class NativeMethods
	{
		/// <summary>
		/// Window message numbers (Win32 values).
		/// </summary>
		public enum WindowMessage
		{
			LeftButtonDown = 0x0201,
			LeftButtonUp = 0x0202,
			LeftButtonDoubleClick = 0x0203,
		}
	}

	/// <summary>
	/// The application clock; it does not advance while stopped.
	/// </summary>
	public static class FrameworkTimer
	{
		static readonly Stopwatch watch = Stopwatch.StartNew();

		public static bool IsStopped
		{
			get { return !watch.IsRunning; }
		}

		/// <summary>
		/// Seconds the clock has run.
		/// </summary>
		internal static double Time
		{
			get { return watch.Elapsed.TotalSeconds; }
		}

		internal static void Stop()
		{
			watch.Stop();
		}

		internal static void Start()
		{
			watch.Start();
		}
	}

	/// <summary>
	/// Owns the window and the device and runs the frame loop.
	/// </summary>
	public class Framework : IDisposable
	{
		public static readonly IntPtr TrueIntPtr = new IntPtr(1);

		public event EventHandler Disposing;
		public event EventHandler DeviceLost;
		public event DeviceEventHandler DeviceCreated;
		public event DeviceEventHandler DeviceReset;

		WndProcCallback wndProc;
		IFrameworkCallback callback;
		bool isRenderingPaused;
		bool isClosing;
		double lastTime;
		Exception loopError;

		public Form Window { get; private set; }
		public Device Device { get; private set; }
		public Caps DeviceCaps { get; private set; }
		public DeviceSettings DeviceSettings { get; private set; }
		public int ExitCode { get; set; }
		public bool IsOverridingFullScreen { get; set; }
		public bool IsNotifiedOnMouseMove { get; set; }

		public void SetWndProcCallback(WndProcCallback wndProcCallback)
		{
			wndProc = wndProcCallback;
		}

		public void SetCallbackInterface(IFrameworkCallback frameworkCallback)
		{
			callback = frameworkCallback;
		}

		/// <summary>
		/// Ignored: there is no command line or dialog handling to set up.
		/// </summary>
		public void Initialize(bool parseCommandLine, bool handleDefaultHotkeys, bool showMessageBoxOnError)
		{
		}

		/// <summary>
		/// Ignored: the window keeps the system cursor.
		/// </summary>
		public void SetCursorSettings(bool showCursorWhenFullScreen, bool clipCursorWhenFullScreen)
		{
		}

		public void CreateWindow(string windowTitle)
		{
			Window = new FrameworkWindow(this);
			Window.Text = windowTitle;
		}

		/// <summary>
		/// Sizes the window, lets the callback accept and adjust the settings, creates the device
		/// on the window and raises DeviceCreated, then DeviceReset.
		/// </summary>
		public void CreateDevice(int adapterOrdinal, bool windowed, int suggestedWidth, int suggestedHeight, IDeviceCreation deviceCreation)
		{
			Window.ClientSize = new Size(suggestedWidth, suggestedHeight);
			DeviceSettings = new DeviceSettings();
			DeviceSettings.presentParams.BackBufferWidth = suggestedWidth;
			DeviceSettings.presentParams.BackBufferHeight = suggestedHeight;
			DeviceSettings.presentParams.Windowed = windowed;
			DeviceCaps = Manager.GetDeviceCaps(adapterOrdinal, DeviceType.Hardware);
			if (!deviceCreation.IsDeviceAcceptable(DeviceCaps, Format.X8R8G8B8, Format.X8R8G8B8, windowed))
			{
				throw new NotSupportedException("No acceptable device");
			}
			deviceCreation.ModifyDeviceSettings(DeviceSettings, DeviceCaps);
			Device = new Device(Window, DeviceSettings.presentParams, DeviceSettings.BehaviorFlags);

			SurfaceDescription description = new SurfaceDescription();
			description.Width = suggestedWidth;
			description.Height = suggestedHeight;
			DeviceEventArgs e = new DeviceEventArgs(Device, description);
			if (DeviceCreated != null)
			{
				DeviceCreated(this, e);
			}
			if (DeviceReset != null)
			{
				DeviceReset(this, e);
			}
		}

		/// <summary>
		/// Shows the window and runs its messages and the frames until it closes. An exception
		/// thrown while handling a message or a frame closes the window and is thrown from here.
		/// </summary>
		public void MainLoop()
		{
			Timer timer = new Timer();
			timer.Interval = 15;
			timer.Tick += new EventHandler(OnTick);
			System.Threading.ThreadExceptionEventHandler onError = delegate(object sender, System.Threading.ThreadExceptionEventArgs e)
			{
				loopError = e.Exception;
				CloseWindow();
			};
			Application.ThreadException += onError;
			lastTime = FrameworkTimer.Time;
			timer.Start();
			try
			{
				Application.Run(Window);
			}
			finally
			{
				timer.Dispose();
				Application.ThreadException -= onError;
			}
			if (loopError != null)
			{
				ExceptionDispatchInfo.Capture(loopError).Throw();
			}
		}

		/// <summary>
		/// One frame: move, draw and present, with the clock's total time and the seconds since
		/// the last frame (zero while time is paused).
		/// </summary>
		void OnTick(object sender, EventArgs e)
		{
			double time = FrameworkTimer.Time;
			float elapsedTime = (float)(time - lastTime);
			lastTime = time;
			if (isRenderingPaused || Window.IsDisposed)
			{
				return;
			}
			callback.OnFrameMove(Device, time, elapsedTime);
			callback.OnFrameRender(Device, time, elapsedTime);
			if (!Window.IsDisposed)
			{
				Device.Present();
			}
		}

		/// <summary>
		/// Stops or restarts the clock, and the frames.
		/// </summary>
		public void Pause(bool pauseTime, bool pauseRendering)
		{
			if (pauseTime)
			{
				FrameworkTimer.Stop();
			}
			else
			{
				FrameworkTimer.Start();
			}
			isRenderingPaused = pauseRendering;
		}

		/// <summary>
		/// Closes the window, which ends MainLoop. The closing messages bypass the WndProc
		/// callback, which may be swallowing every message by then.
		/// </summary>
		public void CloseWindow()
		{
			isClosing = true;
			Window.Close();
		}

		/// <summary>
		/// Raises DeviceLost and Disposing, then disposes the device and the window.
		/// </summary>
		public void Dispose()
		{
			if (Device == null)
			{
				return;
			}
			if (DeviceLost != null)
			{
				DeviceLost(this, EventArgs.Empty);
			}
			if (Disposing != null)
			{
				Disposing(this, EventArgs.Empty);
			}
			Device.Dispose();
			Device = null;
			Window.Dispose();
		}

		/// <summary>
		/// The window; it hands each message to the WndProc callback first.
		/// </summary>
		class FrameworkWindow : Form
		{
			readonly Framework framework;

			public FrameworkWindow(Framework framework)
			{
				this.framework = framework;
			}

			protected override void WndProc(ref Message m)
			{
				if (framework.wndProc != null && !framework.isClosing)
				{
					bool noFurtherProcessing = false;
					IntPtr result = framework.wndProc(m.HWnd, (NativeMethods.WindowMessage)m.Msg, m.WParam, m.LParam, ref noFurtherProcessing);
					if (noFurtherProcessing)
					{
						m.Result = result;
						return;
					}
				}
				base.WndProc(ref m);
			}
		}
	}
}
