// Stand-in for the sample framework's dialog: buttons and radio buttons drawn with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
	/// <summary>
	/// A set of controls placed relative to the dialog's location, drawn on the device's back
	/// buffer and pressed through window messages.
	/// </summary>
	public class Dialog
	{
		static readonly System.Drawing.Font controlFont = new System.Drawing.Font(FontFamily.GenericSansSerif, 10);

		readonly Framework framework;
		readonly List<Button> controls = new List<Button>();
		Point location;
		Button pressed;

		public Dialog(Framework sampleFramework)
		{
			framework = sampleFramework;
		}

		public void AddButton(int id, string text, int x, int y, int width, int height)
		{
			controls.Add(new Button(id, text, x, y, width, height));
		}

		public void AddRadioButton(int id, int buttonGroup, string text, int x, int y, int width, int height, bool isChecked)
		{
			RadioButton radioButton = new RadioButton(id, text, x, y, width, height);
			radioButton.ButtonGroup = buttonGroup;
			radioButton.IsChecked = isChecked;
			controls.Add(radioButton);
		}

		public Button GetButton(int id)
		{
			return controls.Find(delegate(Button b) { return b.Id == id; });
		}

		public RadioButton GetRadioButton(int id)
		{
			return (RadioButton)GetButton(id);
		}

		public void SetLocation(int x, int y)
		{
			location = new Point(x, y);
		}

		/// <summary>
		/// Ignored: controls are not clipped to the dialog.
		/// </summary>
		public void SetSize(int width, int height)
		{
		}

		/// <summary>
		/// Draws each control as a framed rectangle with its text centred; a pressed control and
		/// a checked radio button are filled.
		/// </summary>
		public void OnRender(float elapsedTime)
		{
			using (Graphics g = Graphics.FromImage(framework.Device.BackBuffer))
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				foreach (Button control in controls)
				{
					Rectangle r = ScreenBounds(control);
					RadioButton radioButton = control as RadioButton;
					bool isFilled = control == pressed || (radioButton != null && radioButton.IsChecked);
					using (Brush fill = new SolidBrush(isFilled ? Color.FromArgb(200, 70, 110, 190) : Color.FromArgb(160, 40, 40, 60)))
					{
						g.FillRectangle(fill, r);
					}
					g.DrawRectangle(Pens.White, r);
					g.DrawString(control.Text, controlFont, Brushes.White, r, format);
				}
			}
		}

		/// <summary>
		/// Left button down on a control presses it; up on the pressed control checks a radio
		/// button (unchecking its group) and raises Click. Returns whether the message was used.
		/// </summary>
		public bool MessageProc(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam)
		{
			long l = lParam.ToInt64();
			Point p = new Point((short)(l & 0xFFFF), (short)((l >> 16) & 0xFFFF));
			Button hit = controls.Find(delegate(Button b) { return ScreenBounds(b).Contains(p); });
			// A quick second click arrives as a double click; it presses like the first.
			if ((msg == NativeMethods.WindowMessage.LeftButtonDown || msg == NativeMethods.WindowMessage.LeftButtonDoubleClick) && hit != null)
			{
				pressed = hit;
				return true;
			}
			if (msg == NativeMethods.WindowMessage.LeftButtonUp && pressed != null)
			{
				Button released = pressed;
				pressed = null;
				if (released == hit)
				{
					RadioButton radioButton = released as RadioButton;
					if (radioButton != null)
					{
						foreach (Button b in controls)
						{
							RadioButton other = b as RadioButton;
							if (other != null && other.ButtonGroup == radioButton.ButtonGroup)
							{
								other.IsChecked = false;
							}
						}
						radioButton.IsChecked = true;
					}
					released.OnClick();
				}
				return true;
			}
			return false;
		}

		Rectangle ScreenBounds(Button control)
		{
			Rectangle r = control.Bounds;
			r.Offset(location);
			return r;
		}
	}

	/// <summary>
	/// A push button of a Dialog; Click is raised when it is released over itself.
	/// </summary>
	public class Button
	{
		public event EventHandler Click;

		internal readonly int Id;
		internal readonly string Text;
		internal Rectangle Bounds;

		internal Button(int id, string text, int x, int y, int width, int height)
		{
			Id = id;
			Text = text;
			Bounds = new Rectangle(x, y, width, height);
		}

		/// <summary>
		/// Moves the control, relative to the dialog's location.
		/// </summary>
		public void SetLocation(int x, int y)
		{
			Bounds.Location = new Point(x, y);
		}

		internal void OnClick()
		{
			if (Click != null)
			{
				Click(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// A button of a group in which one at a time is checked.
	/// </summary>
	public class RadioButton : Button
	{
		internal int ButtonGroup;

		public bool IsChecked { get; internal set; }

		internal RadioButton(int id, string text, int x, int y, int width, int height) : base(id, text, x, y, width, height)
		{
		}
	}
}
