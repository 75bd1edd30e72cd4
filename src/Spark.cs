using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Nucleus
{
	/// <summary>
	/// Summary description for Spark.
	/// </summary>
	public class Spark
	{
		// Array of spark effects;
		private const int numSparks = 48;
		CustomVertex.PositionColored[] sparks = null;
		Vector3[] directions = null;
		Vector3 triangle1;
		Vector3 triangle2;
		static readonly int[] sparkColors = new int[] {
			Color.LawnGreen.ToArgb(), Color.Yellow.ToArgb(),
			Color.Cyan.ToArgb()};
		float[] velocity = null;
		float totalTime;
		bool deleteMe;

		/// <summary>
		/// Sixteen small triangles burst out from the position, evenly around it, each at its own
		/// speed; the leading vertex has the particle's colour, the others the spark colours.
		/// </summary>
		public Spark(Vector3 position, int color)
		{
			Random rand = new Random();
			sparks = new CustomVertex.PositionColored[numSparks];
			directions = new Vector3[numSparks];
			velocity = new float[numSparks];
			triangle1 = new Vector3(2.0f, 0.0f, 0.0f);
			triangle2 = new Vector3(0.0f, 2.0f, 0.0f);

			for(int i=0; i<numSparks; i+=3)
			{
				double angle = i*2.0*Math.PI/numSparks;
				directions[i] = new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0.0f);
				velocity[i] = 30.0f + (float)rand.NextDouble()*40.0f;
				sparks[i] = new CustomVertex.PositionColored(position, color);
				sparks[i+1] = new CustomVertex.PositionColored(Vector3.Subtract(position, triangle1),
					sparkColors[rand.Next(sparkColors.Length)]);
				sparks[i+2] = new CustomVertex.PositionColored(Vector3.Subtract(position, triangle2),
					sparkColors[rand.Next(sparkColors.Length)]);
			}
		}

		//get property
		public bool DeleteMe
		{
			get { return deleteMe; }
		}
		public void UpdatePosition(float elapsedTime)
		{
			totalTime += elapsedTime;
			// Each burst lives for 0.7 seconds, after which the owner is expected to remove it.
			if(totalTime > 0.7f)
			{
				deleteMe = true;
			}
			else
			{
				// Each spark is a triangle of three vertices; only the first moves along its
				// direction, and the other two follow at fixed offsets so the shape keeps its
				// size.
				for(int i=0; i<numSparks; i+=3)
				{
					sparks[i].Position = sparks[i].Position
						+ Vector3.Scale(directions[i], velocity[i]*elapsedTime);
					sparks[i+1].Position = Vector3.Subtract(sparks[i].Position, 
						triangle1);
					sparks[i+2].Position = Vector3.Subtract(sparks[i].Position, 
						triangle2);
				}
			}
		}
		public void Draw(Device dev)
		{
			dev.VertexFormat = CustomVertex.PositionColored.Format;
			// Lighting is off so the per-vertex colours show unshaded, then turned back on for the
			// lit meshes drawn afterwards.
			dev.RenderState.ColorVertex = true;	// lighting disabled first and then enabled
			dev.RenderState.Lighting = false;

			// Each three of the numSparks vertices make one triangle of the list.
			dev.DrawUserPrimitives(PrimitiveType.TriangleList, numSparks / 3, sparks);
			dev.RenderState.Lighting = true;		// enable light for drawing other stuff
		}
	}
}
