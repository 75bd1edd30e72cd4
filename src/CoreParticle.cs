/*
 * Represents one coloured sphere particle that draws itself at its position with its own material.
 * All particles share one static sphere mesh, which the first constructor call creates and Cleanup
 * disposes; after Cleanup, the next constructed particle builds a new mesh.
 */
using System.Drawing;

using Direct3D = Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace Nucleus
{
	/// <summary>
	/// Summary description for CoreParticle.
	/// </summary>
	public class CoreParticle
	{
		protected const float sphereRadius = 10.0f;
		protected const int sphereSlices = 24;
		protected const int sphereStacks = 8;

		protected static Direct3D.Mesh particleMesh = null;
		protected int particleID;
		protected Vector3 position;
		/// <summary>
		/// Material is a struct, so SetColor writes diffuse and ambient straight into this field,
		/// and Draw hands the device a copy.
		/// </summary>
		protected Direct3D.Material material;
		protected Color color;

		public CoreParticle() 
		{
		}

		/// <summary>
		/// The first particle made creates the shared mesh.
		/// </summary>
		public CoreParticle(Direct3D.Device dev, int id, Color color)
		{
			if(particleMesh == null)
				particleMesh = Direct3D.Mesh.Sphere(dev,sphereRadius,sphereSlices,sphereStacks);
			particleID = id;
			SetColor = color;
		}

		public int ParticleID
		{
			get 
			{ 
				return particleID; 
			}
			set
			{
				particleID = value;
			}
		}

		public Vector3 Position
		{
			get 
			{ 
				return position; 
			}
			set
			{
				position = value;
			}
		}

		public float Radius
		{
			// Always the fixed mesh radius of 10, the same for every instance.
			get { return sphereRadius; }
		}

		public Color GetColor
		{
			get { return color; }
		}

		public Color SetColor
		{
			set
			{
				color = value;
				material.Diffuse = material.Ambient = color;
			}
		}

		public static void Cleanup()
		{
			if(particleMesh != null) particleMesh.Dispose();
			particleMesh = null;
		}
		
		public void Draw(Direct3D.Device dev)
		{
			dev.Material = material;
			dev.Transform.World = Matrix.Translation(position);
			dev.SetTexture(0,null);
			particleMesh.DrawSubset(0);
		}
	}
}
