/*
 * Orders Direct3D display modes for sorting and holds an array of adapter records with a selected
 * index. The comparer ranks the pixel format first and uses width and height only to break ties.
 */
using System.Collections;

using Direct3D = Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace Nucleus
{
	// Utility class for comparing display modes
	internal class DisplayModeComparer : IComparer
	{
		/// <summary>
		/// Ascending order puts A1R5G5B5 first, then X1R5G5B5, R5G6B5 and A8R8G8B8, with X8R8G8B8
		/// last; for example, 1024x768 X8R8G8B8 against 1280x1024 R5G6B5 returns 1, because the
		/// format decides before size is looked at.
		/// </summary>
		public int Compare(object x, object y)
		{
			Direct3D.DisplayMode displayLeft	= (Direct3D.DisplayMode)x; 
			Direct3D.DisplayMode displayRight	= (Direct3D.DisplayMode)y; 

			// A format outside these five matches no case, breaks out and falls through to the
			// size comparison, as equal formats do.
			if (displayLeft.Format != displayRight.Format)
			{
				switch(displayLeft.Format)
				{
					case Direct3D.Format.X8R8G8B8:
						switch(displayRight.Format)
						{
							case(Direct3D.Format.A8R8G8B8):
								return 1;
							case(Direct3D.Format.R5G6B5):
								return 1;
							case(Direct3D.Format.X1R5G5B5):
								return 1;
							case(Direct3D.Format.A1R5G5B5):
								return 1;
						}
						break;
					case Direct3D.Format.A8R8G8B8:
						switch(displayRight.Format)
						{
							case(Direct3D.Format.X8R8G8B8):
								return -1;
							case(Direct3D.Format.R5G6B5):
								return 1;
							case(Direct3D.Format.X1R5G5B5):
								return 1;
							case(Direct3D.Format.A1R5G5B5):
								return 1;
						}
						break;
					case Direct3D.Format.R5G6B5:
						switch(displayRight.Format)
						{
							case(Direct3D.Format.A8R8G8B8):
								return -1;
							case(Direct3D.Format.X8R8G8B8):
								return -1;
							case(Direct3D.Format.X1R5G5B5):
								return 1;
							case(Direct3D.Format.A1R5G5B5):
								return 1;
						}
						break;
					case Direct3D.Format.X1R5G5B5:
						switch(displayRight.Format)
						{
							case(Direct3D.Format.A8R8G8B8):
								return -1;
							case(Direct3D.Format.X8R8G8B8):
								return -1;
							case(Direct3D.Format.R5G6B5):
								return -1;
							case(Direct3D.Format.A1R5G5B5):
								return 1;
						}
						break;
					case Direct3D.Format.A1R5G5B5:
						switch(displayRight.Format)
						{
							case(Direct3D.Format.A8R8G8B8):
								return -1;
							case(Direct3D.Format.X8R8G8B8):
								return -1;
							case(Direct3D.Format.R5G6B5):
								return -1;
							case(Direct3D.Format.X1R5G5B5):
								return -1;
						}
						break;
				}
			}

			// Width is compared before height, so 800x600 ranks below 1024x600 and 1024x600 below
			// 1024x768.
			if (displayLeft.Width < displayRight.Width)
				return -1;
         
			if (displayLeft.Width > displayRight.Width)
				return 1;

			if (displayLeft.Height < displayRight.Height)
				return -1;

			if (displayLeft.Height > displayRight.Height)
				return 1;

			return 0;
		}
	}
	
	public class DeviceList
	{
		private const int MinimumWidth  = 800;
		private const int MinimumHeight = 600;

		GraphicsInfo[] adapters = null;
		int indexAdapter        = 0;		

		public int AdapterIndex
		{
			get { return indexAdapter; }
		}

		/// <summary>
		/// Returns the array itself, so callers share and can change its elements.
		/// </summary>
		internal GraphicsInfo[] AdapterInfo
		{
			get { return adapters; }
		}
	}
}
