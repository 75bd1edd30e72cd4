/*
 * Builds and animates a cluster of coloured particles around a central sphere: up to 12 on an
 * inner shell and, unless innerOnly is set, 32 more on an outer shell. The constructor reads each
 * shell's vertex positions from tab-separated text files, scales them and gives every slot a
 * random palette colour. RotateCore turns the stored points each frame, GrowCore and DecayCore add
 * or remove one particle per call, and Draw renders the sphere and every occupied slot.
 * numParticles must match the number of non-null slots, since it decides which shell grows or
 * decays.
 */
using System;
using System.IO;
using System.Drawing;

using Direct3D = Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace Nucleus
{
	/// <summary>
	/// Summary description for Core.
	/// </summary>
	public class Core
	{
		/// <summary>
		/// 44 is the 32 outer plus 12 inner slots; the constructor lowers it to 12 for an
		/// inner-only core.
		/// </summary>
		private int maxParticles = 44;
		private int numParticles;
		private int numColors;
		private float coreRadius;
		private static Direct3D.Mesh centralCoreMesh = null;
		
		/// <summary>
		/// Colours are drawn from the first numColors entries, so numColors above seven would index
		/// past this seven-entry palette.
		/// </summary>
		private static readonly Color[] particleColors =
			new Color[]{Color.RoyalBlue,Color.LawnGreen,Color.Yellow,Color.DeepPink,Color.Cyan,Color.Orange,Color.WhiteSmoke};

		/// <summary>
		/// Slots are set to null when a particle decays and refilled by GrowCore; the parallel
		/// point arrays keep every slot's position even while it is empty.
		/// </summary>
		private CoreParticle[] innerCoreMesh;
		private CoreParticle[] outerCoreMesh;
		private Vector3[] innerCorePoints;
		private Vector3[] outerCorePoints;

		private bool innerOnly;

		public Core(Direct3D.Device dev, float coreRadius, int numColors,bool innerOnly)
		{
			this.coreRadius = coreRadius;
			this.numColors  = numColors;
			this.innerOnly  = innerOnly;
			
			if(innerOnly)
				maxParticles = 12;
			
			numParticles = maxParticles;
            
			Random rand = new Random();
			string[] fString;
			StreamReader pointReader = null;
			Color tmpColor;
			Vector3 tmpVector;
			
			// The outer arrays are allocated only here, so every later outer access is guarded by
			// innerOnly.
			if(!innerOnly)
			{
				// Using the pentakis-dodecahedron for the Outer Core
				outerCoreMesh   = new CoreParticle[32];
				outerCorePoints = new Vector3[32];

				pointReader = new StreamReader(GameEngine.MediaPath + "core_pentakis_dodecahedron.txt");
				
				for(int i=0;i<32;++i)
				{
					tmpColor = particleColors[rand.Next(numColors)];
					outerCoreMesh[i] = new CoreParticle(dev,i,tmpColor);
                    	
					// Each line must hold x, y and z separated by tabs; a file with too few lines
					// makes ReadLine return null and the Split throw.
					fString = pointReader.ReadLine().Split('\t');
					tmpVector = new Vector3(Convert.ToSingle(fString[0]),Convert.ToSingle(fString[1]),Convert.ToSingle(fString[2]));
					tmpVector.Scale(20.0f);
					outerCoreMesh[i].Position = outerCorePoints[i] = tmpVector;
				}
				
				pointReader.Close();
			}

			// Icosahedron for the Inner Core
			innerCoreMesh   = new CoreParticle[12];
			innerCorePoints = new Vector3[12];
			
			pointReader = new StreamReader(GameEngine.MediaPath + "core_icosahedron.txt");
			
			for(int i=0;i<12;++i)
			{
				tmpColor = particleColors[rand.Next(numColors)];
				innerCoreMesh[i] = new CoreParticle(dev,i,tmpColor);

				fString = pointReader.ReadLine().Split('\t');
				tmpVector = new Vector3(Convert.ToSingle(fString[0]),Convert.ToSingle(fString[1]),Convert.ToSingle(fString[2]));
				tmpVector.Scale(10.0f);
				innerCoreMesh[i].Position = innerCorePoints[i] = tmpVector;
			}
			
			pointReader.Close();

			// The mesh is static, so each new Core replaces, and frees, the mesh shared by every
			// instance.
			if(centralCoreMesh != null) centralCoreMesh.Dispose();
			centralCoreMesh = Direct3D.Mesh.Sphere(dev,coreRadius*0.25f,24,8);
		}

		public int NumParticles
		{
			get	{ return numParticles; }
		}

		public bool IsCoreEmpty
		{
			get
			{
				if(numParticles <= 0) return true;
                else				  return false;
			}
		}

		public int NumColors
		{
			get { return numColors; }
			set	{ numColors = value; }
		}

		public bool InnerOnly
		{
			get { return innerOnly; }
			set	{ innerOnly = value; }
		}

		/// <summary>
		/// The rotation is applied to the already rotated points, so angles accumulate frame by
		/// frame; at elapsed 0.5 the step is yaw -0.3, pitch 0.5 and roll 0.35 radians.
		/// </summary>
		public void RotateCore(float elapsed)
		{
			// Rotate points for OUTER CORE
			Matrix mRotate = Matrix.RotationYawPitchRoll((-elapsed*0.6f),(elapsed*1.0f),(elapsed*0.7f));

			if(!innerOnly)
			{
				for(int i=0;i<32;++i)  
				{
					// Empty slots are rotated too, so a particle regrown later appears where its
					// slot has since moved.
					outerCorePoints[i] = Vector3.TransformCoordinate(outerCorePoints[i],mRotate);
					if(outerCoreMesh[i] != null) outerCoreMesh[i].Position = outerCorePoints[i];
				}
			}

			// Rotate points for INNER CORE
			for(int i=0;i<12;++i)  
			{
				innerCorePoints[i] = Vector3.TransformCoordinate(innerCorePoints[i],mRotate);
				if(innerCoreMesh[i] != null) innerCoreMesh[i].Position = innerCorePoints[i];
			}
		}

		public void GrowCore(Direct3D.Device dev)
		{
			// The inner shell fills before the outer one; the first empty slot by index is filled,
			// and the loop ends by pushing i to its bound.
			if(numParticles < 12)
			{
				for(int i=0;i<12;++i)
				{
					if(innerCoreMesh[i] == null)
					{
						Random rand = new Random();
						Color tmpColor = particleColors[rand.Next(numColors)];
						innerCoreMesh[i] = new CoreParticle(dev,i,tmpColor);
						innerCoreMesh[i].Position = innerCorePoints[i];
						++numParticles;
						i = 12;//GET OUT OF THE LOOP!!!
					}
				}
			}
			else if(!innerOnly && numParticles < maxParticles)
			{
				for(int i=0;i<32;++i)
				{
					if(outerCoreMesh[i] == null)
					{
						Random rand = new Random();
						Color tmpColor = particleColors[rand.Next(numColors)];
						outerCoreMesh[i] = new CoreParticle(dev,i,tmpColor);
						outerCoreMesh[i].Position = outerCorePoints[i];
						++numParticles;
						i = 32;//GET OUT OF THE LOOP!!!
					}
				}
			}
		}

		public void DecayCore()
		{
			// Decay runs in reverse shell order: outer particles go first while more than 12
			// remain, so a count of 13 drops to 12 by clearing the lowest occupied outer slot, and
			// only then are inner slots cleared.
			if(!innerOnly && numParticles > 12)
			{
				for(int i=0;i<32;++i)
				{
					if(outerCoreMesh[i] != null)
					{
						outerCoreMesh[i] = null;
						--numParticles;
						i = 32;
					} 
				}
			}
			else if(numParticles > 0)
			{
				for(int i=0;i<12;++i)
				{
					if(innerCoreMesh[i] != null)
					{
						innerCoreMesh[i] = null;
						--numParticles;
						i = 12;
					} 
				}
			}
		}

		/// <summary>
		/// Removes one particle in the same order as DecayCore and returns a Spark built from its
		/// position and ARGB colour; on an empty core nothing is removed and the Spark gets the
		/// origin and colour 0.
		/// </summary>
		public Spark DecayCoreAndSpark()
		{
			Vector3 particlePos = new Vector3(0.0f,0.0f,0.0f);
			int particleColor = 0;

			if(!innerOnly && numParticles > 12)
			{
				for(int i=0;i<32;++i)
				{
					if(outerCoreMesh[i] != null)
					{
						particlePos = outerCorePoints[i];
						particleColor = outerCoreMesh[i].GetColor.ToArgb();
						outerCoreMesh[i] = null;
						--numParticles;
						i = 32;
					} 
				}
			}
			else if(numParticles > 0)
			{
				for(int i=0;i<12;++i)
				{
					if(innerCoreMesh[i] != null)
					{
						particlePos = innerCorePoints[i];
						particleColor = innerCoreMesh[i].GetColor.ToArgb();
						innerCoreMesh[i] = null;
						--numParticles;
						i = 12;
					} 
				}
			}

			return new Spark(particlePos,particleColor);
		}

		public void Draw(Direct3D.Device dev)
		{
				// The central sphere is drawn at the origin with a white material and no texture
				// before the particles, and each particle sets its own material and world
				// transform.
				Direct3D.Material matCore = new Direct3D.Material();
				matCore.Diffuse = matCore.Ambient = Color.White;
				dev.Material = matCore;			
				Vector3 vPos = new Vector3(0.0f,0.0f,0.0f);
				dev.Transform.World = Matrix.Translation(vPos);
			dev.SetTexture(0,null);
			centralCoreMesh.DrawSubset(0);

			foreach(CoreParticle particle in innerCoreMesh)
			{
				if(particle != null)
					particle.Draw(dev);
			}

			if(!innerOnly)
			{
				foreach(CoreParticle particle in outerCoreMesh)
				{
					if(particle != null)
						particle.Draw(dev);
				}
			}
		}
	}
}
