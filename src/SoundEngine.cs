/*
 * Plays the game's sound effects and looping background music through DirectSound. The constructor
 * opens the device and loads eight effect files from GameEngine.MediaPath; any exception there
 * turns all sound off instead of failing. Effect methods play their buffer on demand. The
 * soundtrack is loaded only by ChangeSoundtrack or NextTrack, and then loops until it is stopped
 * or replaced. Dispose releases every buffer and then the device.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;

namespace Nucleus
{
	public class SoundEngine : IDisposable
	{
		#region Private Vars
		
		private const string clinkFile = @"sounds\metal_clink_1.wav";
		private const string bangFile = @"sounds\bang.wav";
		private const string explosionFile = @"sounds\explosion.wav";
		private const string popFile = @"sounds\pop.wav";
		private const string dinkFile = @"sounds\metal_clink_2.wav";
		private const string heartbeatFile = @"sounds\beep.wav";
		private const string cheerFile = @"sounds\kids_cheer.wav";
		private const string timeoutFile = @"sounds\timeout.wav";
		private const string soundtrack01File = @"sounds\soundtrack_01_low.wav";
		private const string soundtrack02File = @"sounds\soundtrack_02_low.wav";
		private const string soundtrack03File = @"sounds\soundtrack_03_low.wav";
		private const string soundtrack04File = @"sounds\soundtrack_04_low.wav";
		private const string soundtrack05File = @"sounds\soundtrack_05_low.wav";
		private const string soundtrack06File = @"sounds\soundtrack_06_low.wav";

		private Device soundDevice = null;
		/// <summary>
		/// Cleared by any failure in the constructor; every play and stop method checks it first.
		/// </summary>
		private bool canUseSounds = true;
		/// <summary>
		/// Last number passed to ChangeSoundtrack. NextTrack advances from it even while sound is
		/// off.
		/// </summary>
		private int trackNumber = 0;

		// sound sounds
		private SecondaryBuffer clinkBuffer = null;
		private SecondaryBuffer bangBuffer = null;
		private SecondaryBuffer explosionBuffer = null;
		private SecondaryBuffer popBuffer = null;
		private SecondaryBuffer dinkBuffer = null;
		private SecondaryBuffer heartbeatBuffer = null;
		private SecondaryBuffer cheerBuffer = null;
		private SecondaryBuffer timeoutBuffer = null;

		// background music
		private SecondaryBuffer soundtrackBuffer = null;
		#endregion

		#region Public Functions
		public SoundEngine(Control parent)
		{
			try
			{
				soundDevice = new Device();
				// DirectSound ties the device to the parent control's window.
				soundDevice.SetCooperativeLevel(parent, CooperativeLevel.Priority);
				// Sound ub initializing
				clinkBuffer = new SecondaryBuffer(GameEngine.MediaPath + clinkFile, soundDevice);
				bangBuffer = new SecondaryBuffer(GameEngine.MediaPath + bangFile, soundDevice);
				explosionBuffer = new SecondaryBuffer(GameEngine.MediaPath + explosionFile, soundDevice);
				popBuffer = new SecondaryBuffer(GameEngine.MediaPath + popFile, soundDevice);
				dinkBuffer = new SecondaryBuffer(GameEngine.MediaPath + dinkFile, soundDevice);
				heartbeatBuffer = new SecondaryBuffer(GameEngine.MediaPath + heartbeatFile, soundDevice);
				cheerBuffer = new SecondaryBuffer(GameEngine.MediaPath + cheerFile, soundDevice);
				timeoutBuffer = new SecondaryBuffer(GameEngine.MediaPath + timeoutFile, soundDevice);
			}
			catch
			{
				// A failure at any step leaves the buffers made before it in place but silences
				// everything; Dispose still frees them.
				canUseSounds = false;
			}
		}

		/// <summary>
		/// Each effect method does nothing while sound is off, and otherwise plays its buffer once
		/// with default flags.
		/// </summary>
		public void Clink()
		{
			if (canUseSounds == true && clinkBuffer != null)
				clinkBuffer.Play(0, BufferPlayFlags.Default);
		}
		public void Bang()
		{
			if (canUseSounds == true && bangBuffer != null)
				bangBuffer.Play(0, BufferPlayFlags.Default);
		}
		public void Explode()
		{
			if (canUseSounds == true && explosionBuffer != null)
				explosionBuffer.Play(0, BufferPlayFlags.Default);
		}
		public void Pop()
		{
			if (canUseSounds == true && popBuffer != null)
				popBuffer.Play(0, BufferPlayFlags.Default);
		}
		public void Dink()
		{
			if (canUseSounds == true && dinkBuffer != null)
				dinkBuffer.Play(0, BufferPlayFlags.Default);
		}
		public void Cheer()
		{
			if (canUseSounds == true && cheerBuffer != null)
				cheerBuffer.Play(0, BufferPlayFlags.Default);
		}
		public void TimeIsRunningOut()
		{
			if (canUseSounds == true && timeoutBuffer != null)
				timeoutBuffer.Play(0, BufferPlayFlags.Default);
		}
		/// <summary>
		/// Starts looping only when not already playing and stops only when playing, so it can be
		/// called every frame with the same flag.
		/// </summary>
		public void Heartbeat(bool keepBeating)
		{
			if (canUseSounds == true && heartbeatBuffer != null)
			{
				if (keepBeating == true)
				{
					if(heartbeatBuffer.Status.Playing == false)
						heartbeatBuffer.Play(0, BufferPlayFlags.Looping);
				}

				if (keepBeating == false)
				{
					if(heartbeatBuffer.Status.Playing == true)
						heartbeatBuffer.Stop();
				}

			}
		}
		/// <summary>
		/// Does nothing until ChangeSoundtrack has loaded a buffer. A playing track is stopped
		/// before Play is called again with Looping.
		/// </summary>
		public void PlaySoundtrack()
		{
			if (canUseSounds == true && soundtrackBuffer != null)
			{
				if (this.soundtrackBuffer.Status.Playing == true)
					this.soundtrackBuffer.Stop();
				this.soundtrackBuffer.Play(0, BufferPlayFlags.Looping);
			}
		}
		/// <summary>
		/// Disposes the old buffer before loading the new file, so only one soundtrack is held at a
		/// time. Numbers 1 to 5 pick the matching file and 0 picks the sixth, so the NextTrack
		/// cycle 1, 2, 3, 4, 5, 0 runs through the files in order.
		/// </summary>
		public void ChangeSoundtrack(int trackNum)
		{
			trackNumber = trackNum;
			if (canUseSounds == true)
			{
				if (soundtrackBuffer != null)
					soundtrackBuffer.Dispose();
				switch (trackNum)
				{
					case 1:
						soundtrackBuffer = new SecondaryBuffer(GameEngine.MediaPath + soundtrack01File, soundDevice);
						break;
					case 2:
						soundtrackBuffer = new SecondaryBuffer(GameEngine.MediaPath + soundtrack02File, soundDevice);
						break;
					case 3:
						soundtrackBuffer = new SecondaryBuffer(GameEngine.MediaPath + soundtrack03File, soundDevice);
						break;
					case 4:
						soundtrackBuffer = new SecondaryBuffer(GameEngine.MediaPath + soundtrack04File, soundDevice);
						break;
					case 5:
						soundtrackBuffer = new SecondaryBuffer(GameEngine.MediaPath + soundtrack05File, soundDevice);
						break;
					case 0:
						soundtrackBuffer = new SecondaryBuffer(GameEngine.MediaPath + soundtrack06File, soundDevice);
						break;
				}
				PlaySoundtrack();
			}
		}
		public void NextTrack()
		{
			// Starting from 0, successive calls give 1, 2, 3, 4, 5 and then wrap to 0.
			trackNumber = (trackNumber+1)%6;
			ChangeSoundtrack(trackNumber);
		}
		/// <summary>
		/// Stops the soundtrack but keeps its buffer, so PlaySoundtrack can start the same track
		/// again.
		/// </summary>
		public void StopTheMusic()
		{
			if (canUseSounds == true)
			{
				if (soundtrackBuffer != null)
				{
					if (this.soundtrackBuffer.Status.Playing == true)
						this.soundtrackBuffer.Stop();
				}
				Heartbeat(false); // make sure heartbeat sound ends
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Frees the buffers before the device they were created on.
		/// </summary>
		public void Dispose()
		{
			if(clinkBuffer != null) clinkBuffer.Dispose();
			if(bangBuffer != null) bangBuffer.Dispose();
			if(explosionBuffer != null) explosionBuffer.Dispose();
			if(popBuffer != null) popBuffer.Dispose();
			if(dinkBuffer != null) dinkBuffer.Dispose();
			if(heartbeatBuffer != null) heartbeatBuffer.Dispose();
			if(cheerBuffer != null) cheerBuffer.Dispose();
			if(timeoutBuffer != null) timeoutBuffer.Dispose();
			if(soundtrackBuffer != null) soundtrackBuffer.Dispose();
			if(soundDevice != null) soundDevice.Dispose();
		}
		#endregion
	}
}
