/*
 * Checks the rule objects the levels are built from: particle picking and collision, colour
 * switching, orbit stepping and reshaping, ellipse outlines and the core's two shells. Each test
 * builds its objects on the device that the constructor's Game.Start makes ready. AssertOnEllipse
 * is the shared check that a point list traces a closed, unbroken ellipse around the origin.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Xunit;

namespace Nucleus.Tests
{
	/// <summary>
	/// The rules the levels rest on: particles, orbits, the ellipse outline and the core's shells.
	/// </summary>
	public class RulesTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so this runs before every test and Game.Device
		/// exists before any Particle or Core is built.
		/// </summary>
		public RulesTests()
		{
			Game.Start();
		}

		[Fact]
		public void ParticleIsPickedByARayThroughItAndCollidesWithinItsReach()
		{
			Particle p = new Particle(Game.Device, 0, Color.RoyalBlue, 0, 3);
			p.Position = new Vector3(30, 0, 0);
			Vector3 down = new Vector3(0, 0, -1);

			// The ray at (35, 5) passes about 7 units from the centre at (30, 0) and is picked.
			// The ray at x 45 is 15 units off and is missed.
			Assert.True(p.Pick(Matrix.Identity, new Vector3(35, 5, 215), down));
			Assert.False(p.Pick(Matrix.Identity, new Vector3(45, 0, 215), down));
			// The world transform moves the particle with it.
			Assert.True(p.Pick(Matrix.Translation(new Vector3(15, 0, 0)), new Vector3(45, 0, 215), down));

			// Hits at 19 units from the centre but not at 21, so the collision reach is about 20.
			// CollisionNear reaches to about 30: 59 hits and 61 misses.
			Assert.True(p.CollisionTest(new Vector3(49, 0, 0)));
			Assert.False(p.CollisionTest(new Vector3(51, 0, 0)));
			Assert.True(p.CollisionNear(new Vector3(59, 0, 0)));
			Assert.False(p.CollisionNear(new Vector3(61, 0, 0)));

			// Exactly 20 units away does not capture, so the reach boundary is exclusive. At 15
			// units the particle is captured and pushed out to x 20, which is 25 units short of
			// the controller at 45.
			Assert.False(p.CollisionTestAndUpdate(new Vector3(50, 0, 0)));
			Assert.Equal(ParticleStates.FREE, p.ParticleState);
			Assert.True(p.CollisionTestAndUpdate(new Vector3(45, 0, 0)));
			Assert.Equal(ParticleStates.PARTICLE_CONTROLLED, p.ParticleState);
			Assert.Equal(20, p.Position.X, 3);
			// It then keeps to its side of the particle that controls it.
			p.UpdateControlledParticle(new Vector3(0, 50, 0));
			// The expected offset from the controller is (-10, 0, 0), not the 25 units it had at
			// capture.
			Assert.Equal(new Vector3(-10, 50, 0), p.Position);
		}

		[Fact]
		public void SwitchingColourDarkensAndRestoresEachParticleColour()
		{
			// The two arrays pair up index by index, and the index is also passed as the
			// particle's second argument.
			Color[] bright = { Color.RoyalBlue, Color.LawnGreen, Color.Yellow, Color.DeepPink, Color.Cyan, Color.Orange, Color.WhiteSmoke };
			Color[] dark = { Color.DarkBlue, Color.DarkGreen, Color.DarkGoldenrod, Color.DarkRed, Color.DarkCyan, Color.DarkOrange, Color.DarkGray };
			for (int i = 0; i < bright.Length; i++)
			{
				Particle p = new Particle(Game.Device, i, bright[i], 0, 3);
				p.SwitchColor();
				Assert.Equal(dark[i], p.GetColor);
				p.SwitchColor();
				Assert.Equal(bright[i], p.GetColor);
			}
			// Black is in neither table, so SwitchColor leaves it unchanged.
			Particle other = new Particle(Game.Device, 0, Color.Black, 0, 3);
			other.SwitchColor();
			Assert.Equal(Color.Black, other.GetColor);
		}

		[Fact]
		public void FreeParticleStepsAlongItsOrbitAndWraps()
		{
			Orbit orbit = new Orbit(0, 60, Color.White.ToArgb(), 100);
			int count = orbit.OrbitMesh.Count;
			Particle p = new Particle(Game.Device, 0, Color.Cyan, 0, 60);
			// Starting on the last point forces the step to wrap past the end of the mesh.
			p.OrbitPointIndex = count - 1;

			// At 60 RPM the particle goes round once a second.
			p.UpdateFreeParticle(0.5f, orbit.OrbitMesh);
			// Half a turn is count/2 points, so the index becomes (count - 1 + count/2) mod count.
			// With 100 points that is 149 mod 100 = 49 = 50 - 1.
			Assert.Equal(count / 2 - 1, p.OrbitPointIndex);
			Assert.Equal((Vector3)orbit.OrbitMesh[p.OrbitPointIndex], p.Position);
		}

		[Fact]
		public void DraggedOrbitReturnsToItsRestingCircle()
		{
			Orbit orbit = new Orbit(0, 60, Color.White.ToArgb(), 100);
			Assert.Equal(OrbitStates.NORMAL, orbit.OrbitState);
			// A width of 60 rests as a circle of radius 30.
			AssertOnEllipse(orbit.OrbitMesh, 30, 30);

			orbit.UpdateEllipse(new Vector3(0, 50, 0));
			Assert.Equal(100, orbit.CurWidth);
			Assert.Equal(20, orbit.CurHeight);

			orbit.OrbitState = OrbitStates.RETURNING_TO_NORMAL;
			int steps = 0;
			// The 100-step cap makes a shape that never settles fail instead of hanging. At 0.1 s
			// per step, 5 steps means it settles in half a second.
			while (orbit.OrbitState == OrbitStates.RETURNING_TO_NORMAL && steps < 100)
			{
				orbit.ReturnToNormal(0.1f);
				steps++;
			}
			Assert.Equal(OrbitStates.NORMAL, orbit.OrbitState);
			Assert.Equal(5, steps);
			AssertOnEllipse(orbit.OrbitMesh, 30, 30);

			// A particle left on the old shape moves to the nearest point of the new one.
			Particle p = new Particle(Game.Device, 0, Color.Cyan, 0, 3);
			p.Position = new Vector3(0, 50, 0);
			p.MoveToNewOrbit(orbit.OrbitMesh);
			// The nearest point on a radius-30 circle to (0, 50) is (0, 30). A precision of 0
			// digits allows rounding.
			Assert.Equal(30, p.Position.Y, 0);
		}

		[Fact]
		public void EllipseOutlineIsClosedAndUnbroken()
		{
			// Width 100 and height 60 give half-axes of 50 and 30.
			Ellipse ellipse = new Ellipse(100, 60, 0);
			AssertOnEllipse(ellipse.EllipseMesh, 50, 30);

			// A turned ellipse keeps its size.
			ellipse.generateEllipse(100, 60, 90);
			AssertOnEllipse(ellipse.EllipseMesh, 30, 50);

			// A taller than wide request is refused and the outline stays.
			int count = ellipse.EllipseMesh.Count;
			ellipse.generateEllipse(60, 100, 0);
			// Only the point count is compared, as a sign that the old outline was kept.
			Assert.Equal(count, ellipse.EllipseMesh.Count);
		}

		/// <summary>
		/// Requires more than 20 points and that the first point equals the last, so the outline is
		/// closed. Each point's normalised radius must be within 5% of 1; for example, (30, 0) on
		/// half-axes 30 and 30 gives 1. Neighbouring points must be at most 1.5 units apart, so the
		/// outline has no gaps.
		/// </summary>
		static void AssertOnEllipse(ArrayList mesh, float halfWidth, float halfHeight)
		{
			Assert.True(mesh.Count > 20);
			Assert.Equal((Vector3)mesh[0], (Vector3)mesh[mesh.Count - 1]);
			for (int i = 0; i < mesh.Count; i++)
			{
				Vector3 v = (Vector3)mesh[i];
				double r = Math.Sqrt((v.X * v.X) / (halfWidth * halfWidth) + (v.Y * v.Y) / (halfHeight * halfHeight));
				Assert.InRange(r, 0.95, 1.05);
				if (i > 0)
					Assert.InRange((v - (Vector3)mesh[i - 1]).Length(), 0.0f, 1.5f);
			}
		}

		[Fact]
		public void CoreGrowsInnerShellFirstAndDecaysOuterShellFirst()
		{
			Core core = new Core(Game.Device, 30, 2, false);
			// A full core holds 44 particles. The asserts below split this as 32 in the outer
			// shell and 12 in the inner.
			Assert.Equal(44, core.NumParticles);

			for (int i = 0; i < 32; i++)
				core.DecayCore();
			Assert.Equal(12, core.NumParticles);
			Assert.All(Game.Private<CoreParticle[]>(core, "outerCoreMesh"), c => Assert.Null(c));
			Assert.All(Game.Private<CoreParticle[]>(core, "innerCoreMesh"), c => Assert.NotNull(c));

			for (int i = 0; i < 12; i++)
				core.DecayCoreAndSpark();
			Assert.True(core.IsCoreEmpty);
			// Even with the core empty, DecayCoreAndSpark still returns an object and the count
			// stays at 0.
			Assert.NotNull(core.DecayCoreAndSpark());
			Assert.Equal(0, core.NumParticles);

			core.GrowCore(Game.Device);
			// The first particle grown goes into the inner shell, while the outer shell stays
			// empty.
			Assert.Single(Game.Private<CoreParticle[]>(core, "innerCoreMesh"), c => c != null);
			Assert.All(Game.Private<CoreParticle[]>(core, "outerCoreMesh"), c => Assert.Null(c));
			// The 50 extra calls go past capacity, and the count stops at 44.
			for (int i = 0; i < 50; i++)
				core.GrowCore(Game.Device);
			Assert.Equal(44, core.NumParticles);

			Core inner = new Core(Game.Device, 30, 2, true);
			inner.GrowCore(Game.Device);
			// A core built with true ends at 12, the size of the inner shell alone.
			Assert.Equal(12, inner.NumParticles);
		}
	}
}
