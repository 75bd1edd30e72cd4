using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using Microsoft.DirectX;
using Xunit;

namespace Nucleus.Tests
{
	/// <summary>
	/// A level as GameEngine joins it: created, updated each frame, clicked, dragged and released.
	/// Colours are random, so each test sets up its own situation through the private fields.
	/// </summary>
	public class LevelTests
	{
		public LevelTests()
		{
			Game.Start();
		}

		static Level NewLevel(int n)
		{
			return new Level(n, Game.Device, Game.Device.Transform.View, Game.Device.Transform.Projection, Game.Engine.sounds);
		}

		static T Get<T>(Level level, string field)
		{
			return Game.Private<T>(level, field);
		}

		static void Set(Level level, string field, object value)
		{
			typeof(Level).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(level, value);
		}

		static Particle P(Level level, int i)
		{
			return Get<Particle[]>(level, "particles")[i];
		}

		/// <summary>
		/// Leaves only the given particles in play; the others are dead but not queued to return.
		/// </summary>
		static void Keep(Level level, params int[] ids)
		{
			foreach (Particle p in Get<Particle[]>(level, "particles"))
				if (Array.IndexOf(ids, p.ParticleID) < 0)
					p.ParticleState = ParticleStates.DEAD;
		}

		static void Frames(Level level, int count, float elapsed)
		{
			for (int i = 0; i < count; i++)
				level.Update(elapsed, Game.Device);
		}

		/// <summary>
		/// Runs frames until the particle is in the state, at most a minute of them.
		/// </summary>
		static void FramesUntil(Level level, Particle p, ParticleStates state)
		{
			for (int i = 0; i < 1200 && p.ParticleState != state; i++)
				level.Update(0.05f, Game.Device);
			Assert.Equal(state, p.ParticleState);
		}

		/// <summary>
		/// The pixel where a point of the z = 0 plane is seen.
		/// </summary>
		static Point Screen(Vector3 p)
		{
			Vector3 v = Vector3.TransformCoordinate(p, Matrix.Multiply(Game.Device.Transform.View, Game.Device.Transform.Projection));
			return new Point((int)Math.Round((v.X + 1) / 2 * 640), (int)Math.Round((1 - v.Y) / 2 * 480));
		}

		/// <summary>
		/// The pixel that OnMouseDrag turns into the point p: it puts the held particle 600 units
		/// down the mouse's ray, flattened onto z = 0.
		/// </summary>
		static Point DragPoint(Vector3 p)
		{
			Matrix proj = Game.Device.Transform.Projection;
			return new Point((int)Math.Round((1 - p.X * proj.M11 / 600) * 320), (int)Math.Round((1 - p.Y * proj.M22 / 600) * 240));
		}

		/// <summary>
		/// What the sound stand-in prints while the action runs.
		/// </summary>
		static string Sounds(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		static int Count(string text, string part)
		{
			return text.Split(new string[] { part }, StringSplitOptions.None).Length - 1;
		}

		[Fact]
		public void ComboDraggedOntoASameColouredParticleScoresAndGrowsTheNucleus()
		{
			Level level = NewLevel(1);
			Particle held = P(level, 0), other = P(level, 3);
			Keep(level, 0, 3);
			held.SetColor = other.SetColor = Color.Yellow;
			Core core = Get<Core>(level, "core");
			core.DecayCore();
			core.DecayCore();
			core.DecayCore();

			// The first particle of each orbit starts at its top: (0, 33) and (0, 54).
			Point at = Screen(held.Position);
			level.OnMouseClick(at.X, at.Y, Game.Device, Matrix.Identity);
			Assert.Equal(ParticleStates.PLAYER_CONTROLLED, held.ParticleState);
			Point to = DragPoint(new Vector3(0, 45, 0));
			level.OnMouseDrag(to.X, to.Y, Game.Device, Matrix.Identity);
			Frames(level, 1, 0.02f);
			Assert.Equal(ParticleStates.PARTICLE_CONTROLLED, other.ParticleState);
			level.OnMouseUp(to.X, to.Y, Game.Device);

			Assert.Equal(100, Get<long>(level, "totalPoints"));
			Assert.Equal(1, Get<int>(level, "numberOfCombos"));
			Assert.Equal("+100", ((ComboText)Get<ArrayList>(level, "comboText")[0]).Text);
			FramesUntil(level, other, ParticleStates.DEAD);
			Assert.Equal(ParticleStates.DEAD, held.ParticleState);
			Assert.Equal(11, core.NumParticles);
		}

		[Fact]
		public void ClashingColoursDrainTheNucleusWithSparks()
		{
			Level level = NewLevel(1);
			Particle a = P(level, 0), b = P(level, 3);
			Keep(level, 0, 3);
			a.SetColor = Color.RoyalBlue;
			b.SetColor = Color.LawnGreen;
			// Two free particles that touch with no particle held.
			b.Position = new Vector3(0, 45, 0);

			Frames(level, 1, 0.02f);
			Assert.Equal(ParticleStates.DECAYING_NUCEUS, a.ParticleState);
			Assert.Equal(ParticleStates.DECAYING_NUCEUS, b.ParticleState);
			FramesUntil(level, b, ParticleStates.DEAD);
			Assert.Equal(ParticleStates.DEAD, a.ParticleState);
			Assert.Equal(10, Get<Core>(level, "core").NumParticles);
			Assert.Equal(2, Get<ArrayList>(level, "sparks").Count);
			Assert.Equal(0, Get<long>(level, "totalPoints"));

			// Sparks burn out after 0.7 s.
			Frames(level, 15, 0.05f);
			Assert.Empty(Get<ArrayList>(level, "sparks"));
		}

		[Fact]
		public void FreeParticleGoesRoundItsOrbitOnceInFifteenSecondsAtFourRpm()
		{
			Level level = NewLevel(1);
			Particle p = P(level, 0);
			Keep(level, 0);
			p.RPM = 4;
			int count = Get<Orbit[]>(level, "orbits")[0].OrbitMesh.Count, travelled = 0;
			for (int i = 0; i < 750; i++)
			{
				int from = p.OrbitPointIndex;
				Frames(level, 1, 0.02f);
				travelled += (p.OrbitPointIndex - from + count) % count;
			}
			Assert.InRange(travelled, count * 9 / 10, count);
		}

		[Fact]
		public void FreeParticleTouchingAChainShiftedByAClashJoinsThatChain()
		{
			Level level = NewLevel(1);
			Particle held = P(level, 0), a = P(level, 1), b = P(level, 2), late = P(level, 5);
			Keep(level, 0, 1, 2, 5);
			a.SetColor = b.SetColor = late.SetColor = Color.Yellow;
			Point at = Screen(held.Position);
			level.OnMouseClick(at.X, at.Y, Game.Device, Matrix.Identity);

			// Two free particles meet while one is held: a chain, combo 1.
			b.Position = a.Position + new Vector3(0, 12, 0);
			Frames(level, 2, 0.02f);
			ArrayList combos = Get<ArrayList>(level, "combos");
			Assert.Equal(2, combos.Count);
			Assert.Equal(1, a.ComboID);
			// a stays on its side of b, which leads the chain.
			Assert.True(a.Position.Y < b.Position.Y);

			// A clash on the held particle removes combo 0; the chain moves down to index 0.
			level.RemoveCombo(ParticleStates.DECAYING_NUCEUS, Game.Device, 0);
			late.Position = a.Position + new Vector3(12, 0, 0);
			Frames(level, 1, 0.02f);
			Assert.Equal(ParticleStates.PARTICLE_CONTROLLED, late.ParticleState);
			Assert.Single(combos);
			Assert.Equal(new object[] { 1, 5 }, ((Combo)combos[0]).ComboList.ToArray());
		}

		[Fact]
		public void MeetingTheGoalsWinsLevelOneInItsFirstMinuteAndThenNothingMoves()
		{
			Level level = NewLevel(1);
			Frames(level, 50, 1);
			Assert.False(level.IsGameOver);
			Set(level, "numberOfCombos", 3);
			Get<ArrayList>(level, "comboText").Add(new ComboText(Color.White, new Point(100, 100), "+100"));

			string sounds = Sounds(delegate { Frames(level, 1, 0.02f); });
			Assert.True(level.IsGameWon);
			Assert.True(level.IsGameOver);
			Assert.Equal(1, Count(sounds, "kids_cheer.wav"));

			// GameEngine goes on calling Update while it shows "Level Complete!".
			Vector3 position = P(level, 0).Position;
			string time = level.TimeRemaining;
			sounds = Sounds(delegate { Frames(level, 60, 0.05f); });
			Assert.Equal(position, P(level, 0).Position);
			Assert.Equal(time, level.TimeRemaining);
			Assert.Equal(0, Count(sounds, "kids_cheer.wav"));
			// The combo text fades out all the same.
			Assert.Empty(Get<ArrayList>(level, "comboText"));
		}

		[Fact]
		public void RunningOutOfTimeOrNucleusLoses()
		{
			Level level = NewLevel(1);
			string sounds = Sounds(delegate { Frames(level, 99, 1); });
			Assert.Equal(0, Count(sounds, "timeout.wav"));
			Assert.Equal("00:00:21", level.TimeRemaining);
			sounds = Sounds(delegate { Frames(level, 20, 1); });
			Assert.Equal(1, Count(sounds, "timeout.wav"));
			Assert.False(level.IsGameOver);
			sounds = Sounds(delegate { Frames(level, 3, 0.5f); });
			Assert.True(level.IsGameOver);
			Assert.False(level.IsGameWon);
			Assert.Equal("00:00:00", level.TimeRemaining);
			Assert.Equal(1, Count(sounds, "explosion.wav"));

			// The heartbeat runs while the nucleus is nearly empty; an empty one ends the level.
			level = NewLevel(1);
			Game.Engine.sounds.Heartbeat(false);
			Core core = Get<Core>(level, "core");
			for (int i = 0; i < 8; i++)
				core.DecayCore();
			sounds = Sounds(delegate { Frames(level, 1, 0.02f); });
			Assert.Equal(1, Count(sounds, "play " + GameEngine.MediaPath + @"sounds\beep.wav"));
			for (int i = 0; i < 4; i++)
				core.DecayCore();
			sounds = Sounds(delegate { Frames(level, 1, 0.02f); });
			Assert.True(level.IsGameOver);
			Assert.False(level.IsGameWon);
			Assert.Equal(1, Count(sounds, "stop " + GameEngine.MediaPath + @"sounds\beep.wav"));
			Assert.Equal(1, Count(sounds, "explosion.wav"));
		}

		[Fact]
		public void ArcadeStepsUpAsTheScoreRisesAndNeverRunsOutOfTime()
		{
			Level level = new Level(Game.Device, Game.Device.Transform.View, Game.Device.Transform.Projection, Game.Engine.sounds);
			// 6 particles on 2 orbits play; the other 19 of 25 wait outside.
			Assert.Equal(ParticleStates.FREE, P(level, 5).ParticleState);
			Assert.Equal(ParticleStates.DEAD, P(level, 6).ParticleState);
			Assert.Empty(Get<ArrayList>(level, "deadParticles"));

			Set(level, "totalPoints", 4000L);
			string sounds = Sounds(delegate { Frames(level, 1, 0.02f); });
			// 2000 brings a fourth particle to each orbit, 4000 a third orbit of four.
			Assert.Equal(4, Get<int>(level, "maxParticlesPerOrbit"));
			Assert.Equal(3, Get<int>(level, "numOrbits"));
			Assert.Equal(new object[] { 6, 7, 8, 9, 10, 11 }, Get<ArrayList>(level, "deadParticles").ToArray());
			Assert.Equal(2, Get<int>(level, "numColors"));

			sounds += Sounds(delegate { Frames(level, 300, 0.05f); });
			Assert.Equal(new int[] { 4, 4, 4, 0, 0 }, Get<int[]>(level, "curParticlesOnOrbit"));
			for (int i = 0; i < 12; i++)
				Assert.NotEqual(ParticleStates.DEAD, P(level, i).ParticleState);
			Assert.Equal(2, P(level, 11).OrbitID);

			Set(level, "totalPoints", 10000L);
			Frames(level, 1, 0.02f);
			Assert.Equal(3, Get<int>(level, "numColors"));
			Assert.Equal(3, Get<Core>(level, "core").NumColors);
			Assert.Equal(4, P(level, 0).RPM);
			Assert.Equal(9, Get<int>(level, "coreDecayRate"));
			Assert.False(level.IsGameOver);
			Assert.Equal(0, Count(sounds, "timeout.wav"));
		}

		[Fact]
		public void ScoringMultipliesByChainsAndByTheRisingCascadeMultiplier()
		{
			Level level = NewLevel(6);
			ArrayList combos = Get<ArrayList>(level, "combos");
			// A held cluster of 3 and a pair caught while earlier particles still flew in.
			Combo cluster = new Combo(0, 0);
			cluster.AddParticle(1);
			cluster.AddParticle(2);
			Combo pair = new Combo(1, 3);
			pair.AddParticle(4);
			pair.PartOfCascade = true;
			combos.Add(cluster);
			combos.Add(pair);
			Set(level, "isParticleSelected", true);
			Set(level, "selectedParticleID", 0);
			level.OnMouseUp(320, 240, Game.Device);

			// (300 + 100) x 2 combos x cascade multiplier 2.
			Assert.Equal(1600, Get<long>(level, "totalPoints"));
			Assert.Equal(1, Get<int>(level, "numberOfClusters"));
			Assert.Equal(1, Get<int>(level, "numberOfChains"));
			Assert.Equal(1, Get<int>(level, "numberOfCascades"));
			Assert.Equal(ParticleStates.GROWING_NUCLEUS, P(level, 4).ParticleState);

			// The next cascade before anything lands multiplies by 3.
			pair = new Combo(0, 5);
			pair.AddParticle(6);
			pair.PartOfCascade = true;
			combos.Add(pair);
			Set(level, "isParticleSelected", true);
			Set(level, "selectedParticleID", 5);
			level.OnMouseUp(320, 240, Game.Device);
			Assert.Equal(1900, Get<long>(level, "totalPoints"));
			Assert.Equal(1600, Get<long>(level, "comboPoints"));

			// Once a particle lands with nothing held, the multiplier starts again.
			FramesUntil(level, P(level, 0), ParticleStates.DEAD);
			Assert.Equal(1, Get<int>(level, "cascadeMultiplier"));
		}

		[Fact]
		public void AbsorbedParticleWaitsOutsideThenArrivesOnAnOrbitWithRoom()
		{
			Level level = NewLevel(1);
			Particle p = P(level, 4);
			p.ParticleState = ParticleStates.GROWING_NUCLEUS;
			FramesUntil(level, p, ParticleStates.DEAD);
			Assert.Equal(new Vector3(Get<int>(level, "xMax"), Get<int>(level, "yMax"), 0), p.Position);
			Assert.Equal(new object[] { 4 }, Get<ArrayList>(level, "deadParticles").ToArray());
			Assert.Equal(new int[] { 3, 2 }, Get<int[]>(level, "curParticlesOnOrbit"));

			// A second later it comes back, dark, to orbit 1, the only one with room.
			Frames(level, 21, 0.05f);
			Assert.Equal(ParticleStates.ARRIVING, p.ParticleState);
			Assert.Equal(1, p.OrbitID);
			Assert.Empty(Get<ArrayList>(level, "deadParticles"));
			Assert.Equal(new int[] { 3, 3 }, Get<int[]>(level, "curParticlesOnOrbit"));
			Color dark = p.GetColor;

			FramesUntil(level, p, ParticleStates.FREE);
			Assert.NotEqual(dark, p.GetColor);
			Assert.Contains((object)p.Position, Get<Orbit[]>(level, "orbits")[1].OrbitMesh.ToArray());
		}

		[Fact]
		public void AllTwentyLevelsLoadAndChain()
		{
			int colours = 0, decay = int.MaxValue;
			for (int n = 1; n <= 20; n++)
			{
				Assert.True(Level.DoesLevelExist(n));
				Level level = NewLevel(n);
				Assert.Equal(n, Get<int>(level, "levelID"));
				Assert.NotEmpty(level.TextGoal);
				// Harder as they go, and the clock fits the HUD's m:ss.
				Assert.True(Get<int>(level, "numColors") >= colours && Get<int>(level, "coreDecayRate") <= decay);
				colours = Get<int>(level, "numColors");
				decay = Get<int>(level, "coreDecayRate");
				Assert.True(Get<float>(level, "maxTime") < 600);
				level.Dispose();
			}
			Assert.False(Level.DoesLevelExist(21));
		}
	}
}
