using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Nucleus
{
	public class Particle : Nucleus.CoreParticle
	{
		private ParticleStates particleState;
		private int orbitID;
		private int orbitPointIndex;
		private int comboID;
		private Vector3 comboPosition;
		private Vector3 moveToPosition;
		private int rpm;
		private float time;

		/// <summary>
		/// A new particle is free on its orbit; the caller places it on the orbit's mesh.
		/// </summary>
		public Particle(Device dev, int id, Color color, int orbitID, int rpm) : base(dev, id, color)
		{
			this.orbitID = orbitID;
			this.rpm = rpm;
			particleState = ParticleStates.FREE;
		}

		public ParticleStates ParticleState
		{
			get { return particleState; }	
			set { particleState = value; }
		}
		public int OrbitID
		{
			get { return orbitID; }
			set { orbitID = value; }
		}
		public int OrbitPointIndex
		{
			get { return orbitPointIndex; }
			set { orbitPointIndex = value; }
		}
		public int ComboID
		{
			get { return comboID; }
			set { comboID = value; }
		}
		public Vector3 ComboPosition
		{
			get { return comboPosition; }
			set { comboPosition = value; }
		}
		public Vector3 MoveToPosition
		{
			get { return moveToPosition; }
			set { moveToPosition = value; }
		}
		public int RPM
		{
			get { return rpm; }
			set { rpm = value; }
		}

		/// <summary>
		/// Determine wether this object was picked by the mouse
		/// </summary>
		/// <param name="worldSpace">world transform; combined with the particle's position and inverted to get model space</param>
		/// <param name="pickRayOrigin">origin of the pick ray</param>
		/// <param name="pickRayDirection">direction of the pick ray</param>
		/// <returns>True if this object was picked</returns>
		public bool Pick(Matrix worldSpace, Vector3 pickRayOrigin, Vector3 pickRayDirection)
		{
			// Inverting the particle's translation combined with the world transform maps the pick
			// ray into the mesh's own space, where Intersect works.
			Matrix m = Matrix.Invert(Matrix.Multiply( Matrix.Translation(position),worldSpace));

			// Building pick ray in object's local space using vector transform
			Vector3 originObject = Vector3.TransformCoordinate(pickRayOrigin, m);
			// TransformNormal drops the translation, so the direction is rotated and scaled but
			// not moved, unlike the origin.
			Vector3 directionObject = Vector3.TransformNormal(pickRayDirection, m); 
			// Test for hit between the ray origin, direction and the mesh
			IntersectInformation intersectInformation;
			return particleMesh.Intersect(originObject, directionObject, out intersectInformation);
		}
		public bool CollisionTest(Vector3 otherParticle)
		{
			// A hit needs centres within 20 units; CollisionNear uses 30 to detect an approach
			// before contact.
			float tolerance = 20.0f;
			Vector3 diff = position-otherParticle;
			if (diff.Length() <= tolerance)
				return true;
			return false;
		}
		public bool CollisionNear(Vector3 otherParticle)
		{
			float tolerance = 30.0f;
			Vector3 diff = position-otherParticle;
			if (diff.Length() <= tolerance)
				return true;
			return false;
		}
		public bool CollisionTestAndUpdate(Vector3 otherParticle)
		{
			Vector3 diff = position-otherParticle;
			// On contact the particle is pushed back 10 units along the line from the other
			// centre, and it follows the controlling particle 10 units out on that side.
			if (diff.Length() < 20.0f)
			{
				diff.Normalize();
				diff.Scale(-10.0f);
				this.comboPosition = diff;
				this.position = this.position-diff;	// updated particle's position slightly
				this.particleState = ParticleStates.PARTICLE_CONTROLLED;	// controlled particle
				return true;
			}
			return false;
		}
		public void MoveToNewOrbit(ArrayList orbitMesh)
		{
			// find the point on the mesh nearest the particle
			int nearestIndex = 0;
			Vector3 nearestPosition;
			// Only mesh points closer than 1000 units can be chosen; if none is, the particle
			// jumps to point 0.
			float nearestDistance = 1000.0f;
			Vector3 v;

			nearestPosition = (Vector3)orbitMesh[0];
			for (int i=0; i<orbitMesh.Count; i++)
			{
				v = (Vector3)orbitMesh[i]-position;
				if (v.Length() < nearestDistance)
				{
					nearestIndex = i;
					nearestDistance = v.Length();
					nearestPosition = (Vector3)orbitMesh[i];
				}
			}
			position = nearestPosition;	// move to new position
			orbitPointIndex = nearestIndex;
		}
		public void UpdateFreeParticle(float elapsed, ArrayList orbitMesh)
		{
			// update the orbit position
			float index = rpm*orbitMesh.Count/60.0f;	// index per second
			time += elapsed;
			// Time accumulates until at least one whole point is due, so at low frame times the
			// particle steps in whole points rather than stalling.
			if ((index*time) >= 1.0f)
			{
				orbitPointIndex += (int)(index*time);
				// Wrapping the index keeps the particle on the closed orbit and inside the mesh
				// bounds.
				orbitPointIndex %= orbitMesh.Count;
				position = (Vector3)orbitMesh[orbitPointIndex];
				time = 0.0f;
			}
		}
		public void UpdateControlledParticle(Vector3 ctrlPosition)
		{
			position = ctrlPosition-comboPosition;
		}
		public void SwitchColor()
		{
			// Each bright colour swaps with its dark partner, so two calls restore the original;
			// colours outside these pairs stay as they are.
			if (color == Color.RoyalBlue)
			{
				color = Color.DarkBlue;
			}
			else if (color == Color.LawnGreen)
			{
				color = Color.DarkGreen;
			}
			else if (color == Color.Yellow)
			{
				color = Color.DarkGoldenrod;
			}
			else if (color == Color.DeepPink)
			{
				color = Color.DarkRed;
			}
			else if (color == Color.Cyan)
			{
				color = Color.DarkCyan;
			}	
			else if (color == Color.Orange)
			{
				color = Color.DarkOrange;
			}
			else if (color == Color.WhiteSmoke)
			{
				color = Color.DarkGray;
			}
			else if (color == Color.DarkBlue)
			{
				color = Color.RoyalBlue;
			}
			else if (color == Color.DarkGreen)
			{
				color = Color.LawnGreen;
			}
			else if (color == Color.DarkGoldenrod)
			{
				color = Color.Yellow;
			}
			else if (color == Color.DarkRed)
			{
				color = Color.DeepPink;
			}
			else if (color == Color.DarkCyan)
			{
				color = Color.Cyan;
			}
			else if (color == Color.DarkOrange)
			{
				color = Color.Orange;
			}
			else if (color == Color.DarkGray)
			{
				color = Color.WhiteSmoke;
			}

			// The material must be refreshed because rendering uses the material, not the colour
			// field.
			material.Diffuse = material.Ambient = this.color;
		}
	}
}
