/*
 * Keeps one orbit as an ellipse mesh that a position can stretch and that then eases back to a
 * circle. UpdateEllipse(Vector3) turns a point's angle and distance from the origin into a rotated
 * ellipse whose axes add up to 2*maxSize, within clamps. ReturnToNormal then moves both axes back
 * toward maxSize a little on each call, and marks the orbit NORMAL once they match. Every reshape
 * regenerates the Ellipse and re-reads its mesh, which Draw renders as a coloured line strip.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Nucleus
{
	/// <summary>
	/// Summary description for Orbit.
	/// </summary>
	public class Orbit
	{
		private Vector3 origin;
		private int orbitID;
		private int orbitColor;
		private ArrayList orbitMesh;
		private double maxSize;
		private double curWidth;
		private double curHeight;
		/// <summary>
		/// Rotation in degrees from the last reshape; ReturnToNormal passes it back in so the orbit
		/// shrinks back without turning.
		/// </summary>
		private double curTheta;
		/// <summary>
		/// Size units per second by which ReturnToNormal moves each axis toward maxSize.
		/// </summary>
		private float retToNormSpeed;
		private OrbitStates orbitState;
		private Ellipse ellipse;

		/// <summary>
		/// An orbit starts at rest: a circle of width and height maxSize around the origin.
		/// </summary>
		public Orbit(int orbitID, double maxSize, int orbitColor, float retToNormSpeed)
		{
			this.orbitID = orbitID;
			this.maxSize = maxSize;
			this.orbitColor = orbitColor;
			this.retToNormSpeed = retToNormSpeed;
			curWidth = curHeight = maxSize;
			ellipse = new Ellipse(maxSize, maxSize, 0.0);
			// Read again after every generateEllipse call so that the mesh always matches the
			// current shape.
			orbitMesh = ellipse.EllipseMesh;
			orbitState = OrbitStates.NORMAL;
		}

		public ArrayList OrbitMesh
		{
			get { return orbitMesh; }
			set { orbitMesh = value; }
		}
		public int OrbitID
		{
			get { return orbitID; }
			set { orbitID = value; }
		}
		public OrbitStates OrbitState
		{
			get { return orbitState; }
			set { orbitState = value; }
		}
		public double CurWidth
		{
			get { return curWidth; }
			set { curWidth = value; }
		}
		public double CurHeight
		{
			get { return curHeight; }
			set { curHeight = value; }
		}
		public double MaxSize
		{
			get { return maxSize; }
			set { maxSize = value; }
		}

		/// <summary>
		/// Atan2 gives radians in (-π, π], and 57.2957795 is degrees per radian, so the result lies
		/// in (-180, 180].
		/// </summary>
		public double GetTheta(Vector3 pos)
		{
			return (System.Math.Atan2(pos.Y, pos.X) * 57.2957795);
		}
		/// <summary>
		/// Twice the distance from the origin, clamped to [15, 2*maxSize]; with maxSize 100, a
		/// point 30 away gives 60 and a point 5 away gives 15.
		/// </summary>
		public double GetWidth(Vector3 pos)
		{
			Vector3 vOrigin = new Vector3(0.0f, 0.0f, 0.0f);
			Vector3 vDist = vOrigin-pos;
			double width = 2.0f*vDist.Length();
			width = System.Math.Min(width, 2.0*maxSize);
			return System.Math.Max(15.0, width);
		}
		/// <summary>
		/// Width and height add up to 2*maxSize unless a clamp applies: with maxSize 100, width 60
		/// gives 140, but width 190 gives 15 rather than 10.
		/// </summary>
		public double GetHeight(double width)
		{
			double height = System.Math.Max(15.0, 2.0*maxSize-width);
			return System.Math.Min(2.0*maxSize, height);
		}
		/// <summary>
		/// Sets the shape directly, with no clamping or axis swap, and stores the values for
		/// ReturnToNormal.
		/// </summary>
		public void UpdateEllipse(double a, double b, double theta)
		{
			curWidth = a;
			curHeight = b;
			curTheta = theta;
			ellipse.generateEllipse(a, b, theta);
			orbitMesh = ellipse.EllipseMesh;
		}
		public void UpdateEllipse(Vector3 pos)
		{
			double theta = GetTheta(pos);
			double width = GetWidth(pos);
			double height = GetHeight(width);
			// Keeps width as the larger axis, because swapping the axes and adding 90 degrees
			// describes the same ellipse; with maxSize 100, a point 30 away gives 60 by 140,
			// stored as 140 by 60. The C# % operator keeps the sign, so -120 becomes -30, not 330.
			if (height > width)
			{
				double temp = width;
				width = height;
				height = temp;
				theta = (theta+90.0)%360.0;
			}
			curWidth = width;
			curHeight = height;
			curTheta= theta;
			ellipse.generateEllipse(width, height, theta);
			orbitMesh = ellipse.EllipseMesh;
		}
		public void UpdateOrbitMesh()
		{
			orbitMesh = ellipse.EllipseMesh;
		}
		public void ReturnToNormal(float elapsed)
		{
			// Exact equality is reached because the clamps below stop at maxSize, but the state
			// becomes NORMAL only on the call after both axes arrive.
			if ((curHeight == maxSize) && (curWidth == maxSize))
			{
				this.orbitState = OrbitStates.NORMAL;
				return;
			}
			// With speed 50 and elapsed 0.1, each axis moves 5 units: for maxSize 100, width 140
			// becomes 135 and height 60 becomes 65.
			float delta = elapsed*retToNormSpeed;
			double newWidth = curWidth;
			double newHeight = curHeight;
			if (curWidth > maxSize)
			{
				newWidth = System.Math.Max(maxSize, curWidth-delta);
			}
			else if (curWidth < maxSize)
			{
				newWidth = System.Math.Min(maxSize, curWidth+delta);
			}
			if (curHeight > maxSize)
			{
				newHeight = System.Math.Max(maxSize, curHeight-delta);
			}
			else if (curHeight <  maxSize)
			{
				newHeight = System.Math.Min(maxSize, curHeight+delta);
			}
			this.UpdateEllipse(newWidth, newHeight, curTheta);
		}

		/// <summary>
		/// Draws the mesh as an unlit line strip; the World set here is the one the sparks drawn
		/// after the orbits use.
		/// </summary>
		public void Draw(Device dev)
		{
			CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[orbitMesh.Count];
			for(int i=0; i<orbitMesh.Count; ++i)
				vertices[i] = new CustomVertex.PositionColored((Vector3)orbitMesh[i], orbitColor);

			dev.Transform.World = Matrix.Translation(origin);
			dev.VertexFormat = CustomVertex.PositionColored.Format;
			dev.RenderState.Lighting = false;
			// A line strip of N vertices has N-1 segments. Lighting is switched off so the vertex
			// colours show, then back on for later draws.
			dev.DrawUserPrimitives(PrimitiveType.LineStrip, vertices.Length-1, vertices);
			dev.RenderState.Lighting = true;
		}
	}
}
