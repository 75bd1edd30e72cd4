// Stand-in for Managed DirectSound: reads WAV files and prints a line to standard output for each Play and Stop.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
	public enum CooperativeLevel { Priority = 2 }
	[Flags]
	public enum BufferPlayFlags { Default = 0, Looping = 1 }

	public struct BufferStatus
	{
		public bool Playing;
	}

	/// <summary>
	/// The sound device, tied to a window.
	/// </summary>
	public class Device : IDisposable
	{
		IntPtr window;

		public Device()
		{
		}

		public void SetCooperativeLevel(Control owner, CooperativeLevel level)
		{
			window = owner.Handle;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// A sound loaded from a WAV file; playing it prints "sound: play PATH", stopping it "sound: stop PATH".
	/// </summary>
	public class SecondaryBuffer : IDisposable
	{
		string path;
		TimeSpan length;
		Stopwatch playing = new Stopwatch();
		bool looping;

		/// <summary>
		/// Reads the RIFF/WAVE header for the byte rate and the data length; throws
		/// InvalidDataException when the file is no WAV file.
		/// </summary>
		public SecondaryBuffer(string fileName, Device parent)
		{
			path = fileName;
			using (BinaryReader r = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read)))
			{
				if (Tag(r) != "RIFF" || r.ReadInt32() < 0 || Tag(r) != "WAVE")
					throw new InvalidDataException(fileName + " is not a WAV file");
				int byteRate = 0;
				while (true)
				{
					string chunk = Tag(r);
					int size = r.ReadInt32();
					if (chunk == "data" && byteRate > 0)
					{
						length = TimeSpan.FromSeconds((double)size / byteRate);
						break;
					}
					long next = r.BaseStream.Position + size + (size & 1);
					if (chunk == "fmt ")
					{
						r.ReadBytes(8);
						byteRate = r.ReadInt32();
					}
					r.BaseStream.Position = next;
				}
			}
		}

		/// <summary>
		/// Four ASCII bytes; throws EndOfStreamException at the end of the file.
		/// </summary>
		static string Tag(BinaryReader r)
		{
			byte[] b = r.ReadBytes(4);
			if (b.Length < 4)
				throw new EndOfStreamException();
			return Encoding.ASCII.GetString(b);
		}

		/// <summary>
		/// Plays from the start: once for its length, or until Stop when looping.
		/// </summary>
		public void Play(int priority, BufferPlayFlags flags)
		{
			looping = (flags & BufferPlayFlags.Looping) != 0;
			playing.Restart();
			Console.WriteLine("sound: play " + path);
		}

		public void Stop()
		{
			playing.Reset();
			Console.WriteLine("sound: stop " + path);
		}

		public BufferStatus Status
		{
			get
			{
				BufferStatus status;
				status.Playing = playing.IsRunning && (looping || playing.Elapsed < length);
				return status;
			}
		}

		public void Dispose()
		{
		}
	}
}
