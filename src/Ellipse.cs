/*
 * Rasterises a rotated ellipse centred at the origin into an ordered, closed list of integer-grid
 * points. generateEllipse builds the implicit conic for the given axes and angle. It walks the
 * right-hand half in four arcs using an incremental midpoint test, then mirrors that half through
 * the origin. AddPoint fills any gap of two units or more with interpolated points, so the outline
 * has no holes.
 */
using System;
using System.Collections;

using Microsoft.DirectX;

namespace Nucleus
{
	/// <summary>
	/// Summary description for Ellipse.
	/// </summary>
	public class Ellipse
	{
		private ArrayList ellipseMesh;
		private int ellipseColor = System.Drawing.Color.White.ToArgb();

		/// <summary>
		/// a and b are full axis lengths and theta is a rotation in degrees; b greater than a
		/// leaves the list empty.
		/// </summary>
		public Ellipse(double a, double b, double theta)
		{
			ellipseMesh = new ArrayList();
			generateEllipse(a,b,theta);
		}

		public ArrayList EllipseMesh
		{
			get { return ellipseMesh; }
			set { ellipseMesh = value; }
		}

		public void generateEllipse(double a, double b, double theta)
		{
			double focalDistance;
			double d1, d2;
			double DXM, DYM;
			double aa, bb, cc;
			double fxy;
			double f;
			double Vdiff;
			double Hdiff, Hsame;
			double TwoASquare, TwoBSquare;
			double Xm0, Xm1, Ym0, Ym1;
			double XM1, YM1;
			double XN, YN;
			double XM, YM;
			double XM0, YM0;
			double endX, endY;
			double pixelscale;

			Vector3 newPoint;
			Vector3 oldPoint = new Vector3(0.0f,0.0f,0.0f);

			// This check comes before Clear, so a later call with b greater than a keeps the
			// earlier points.
			if(b > a)
				return;

			a /= 2;
			b /= 2;

			ellipseMesh.Clear();

			pixelscale = 1.0;

			focalDistance = Math.Sqrt(a*a - b*b);
			// d2 and d1 are the x and y parts of the focal offset, with theta turned from degrees
			// to radians.
			d2 = focalDistance*Math.Cos(theta*0.0174532925);         //Compute d2
			d1 = focalDistance*Math.Sin(theta*0.0174532925);         //Compute d1

			// These terms define the conic DYM·x² + cc·x·y + DXM·y² + Vdiff = 0; for a 20, b 12
			// and theta 0 the semi-axes are 10 and 6, the focal distance 8, DYM 36, DXM 100, cc 0
			// and Vdiff -3600, giving 36x² + 100y² = 3600.
			DYM = a*a - d2*d2;
			aa  = DYM + DYM;
			fxy = -d2*d1;
			cc  = fxy + fxy;
			DXM = a*a - d1*d1;
			bb  = DXM + DXM;
			Vdiff = a*a*(d2*d2 - DXM);
			TwoASquare = DYM*DXM - fxy*fxy;
			
			// A degenerate ellipse stops here; for example, b 0 with theta 0 makes DYM zero.
			if((TwoASquare == 0) || (DYM == 0) || (DXM == 0))
				throw new DivideByZeroException();

			// (Xm1, Xm0) is the topmost point and (Ym0, Ym1) the rightmost; in the example they
			// are (0, 6) and (10, 0).
			Xm0 = Math.Sqrt(-Vdiff*DYM/TwoASquare);
			Xm1 = -fxy*Xm0/DYM;
			Ym0 = Math.Sqrt(-Vdiff*DXM/TwoASquare);
			Ym1 = -fxy*Ym0/DXM;

			XM0 = Math.Floor(Xm1 + 0.5);
			YM0 = Math.Floor(Xm0 + 0.5);

			newPoint = new Vector3((float)(XM0*pixelscale),(float)YM0,0.0f);
			ellipseMesh.Add(newPoint);
			oldPoint = newPoint;

			//First arc
			YM1 = DXM - fxy;
			XM1 = DYM - fxy;
			TwoBSquare = DYM*YM1*YM1 + cc*XM1*YM1 + DXM*XM1*XM1;
			
			if((TwoBSquare == 0) || (XM1 == 0))
				throw new DivideByZeroException();

			// (XN, YN) is where the outline's slope is -1, which splits x-stepping from
			// y-stepping; the sign flip keeps it clockwise from the top point, and the example
			// gives about (8.6, 3.1), rounded to (9, 3).
			YN = Math.Sqrt(-Vdiff*XM1*XM1/TwoBSquare);
			XN = YM1*YN/XM1;

			if(YN*Xm1 - XN*Xm0 > 0)
			{
				XN = -XN;
				YN = -YN;
			}
 
			endX = Math.Floor(XN + 0.5);
			endY = Math.Floor(YN + 0.5);

			XM = XM0 + 1.0;
			YM = YM0 - 0.5;

			// f is the conic evaluated at the midpoint between the two candidate next pixels; f
			// changes by Hdiff on a straight step and by Hdiff + Hsame on a diagonal one, and
			// constant updates to these avoid re-evaluating the quadratic.
			f     = DYM*XM*XM + cc*XM*YM + DXM*YM*YM + Vdiff;
			Hdiff = aa + DYM + aa*XM0 + cc*YM0 - fxy;
			Hsame = bb - cc - cc - cc*XM0 - bb*YM0;

			// Each arc stops once both coordinates are within one unit of its end point, which is
			// then snapped to and becomes the next arc's start.
			while((Math.Abs(XM0 - endX) > 1) || (Math.Abs(YM0 - endY) > 1))
			{
				newPoint = new Vector3((float)(XM0*pixelscale),(float)YM0,0.0f);
				oldPoint = AddPoint(newPoint,oldPoint);

				XM0 = XM0 + 1.0;

				// A negative f puts the midpoint inside the ellipse, since the conic is negative
				// at the centre, so y stays; otherwise the step also moves down.
				if(f < 0)
				{   
					f += Hdiff;
				}
				else
				{
					YM0 = YM0 - 1.0;
					f += Hdiff + Hsame;
					Hdiff -= cc;
					Hsame += bb;
				}
				Hdiff += aa;
				Hsame -= cc;
			}

			if((XM0 != endX) || (YM0 != endY)) 
			{
				newPoint = new Vector3((float)(XM0*pixelscale),(float)YM0,0.0f);
				oldPoint = AddPoint(newPoint,oldPoint);
			}

			XM0 = endX;
			YM0 = endY;
            
			//Second arc
			endX = Math.Floor(Ym0 + 0.5);
			endY = Math.Floor(Ym1 + 0.5);

			// The second arc steps y downward from the slope -1 point to the rightmost point, and
			// the third and fourth arcs continue to the bottom point, (0, -6) in the example.
			XM = XM0 + 0.5;
			YM = YM0 - 1.0;

			f     = DYM*XM*XM + cc*XM*YM + DXM*YM*YM + Vdiff;
			Hdiff = bb + DXM - cc*XM0 - bb*YM0 - fxy;
			Hsame = aa + aa*XM0 + cc*YM0 - cc - cc;

			while((Math.Abs(XM0 - endX) > 1) || (Math.Abs(YM0 - endY) > 1))
			{
				newPoint = new Vector3((float)(XM0*pixelscale),(float)YM0,0.0f);
				oldPoint = AddPoint(newPoint,oldPoint);
				
				YM0 = YM0 - 1.0;
				
				if(f > 0)
				{
					f += Hdiff;
				}
				else
				{
					XM0 = XM0 + 1.0;
					f += Hdiff + Hsame;
					Hdiff -= cc;
					Hsame += aa;
				}
				Hdiff += bb;
				Hsame -= cc;
			}
	
			if((XM0 != endX) || (YM0 != endY)) 
			{
				newPoint = new Vector3((float)(XM0*pixelscale),(float)YM0,0.0f);
				oldPoint = AddPoint(newPoint,oldPoint);
			}

			XM0 = endX;
			YM0 = endY;
			
			//Third arc
			YM1 = -fxy - DXM;
			XM1 = DYM + fxy;
			TwoBSquare = DYM*YM1*YM1 + cc*XM1*YM1 + DXM*XM1*XM1;
			
			if((TwoBSquare == 0) || (XM1 == 0))
				throw new DivideByZeroException();

			YN = -Math.Sqrt(-Vdiff*XM1*XM1/TwoBSquare);
			XN = YM1*YN/XM1;

			if(YN*Xm1 - XN*Xm0 > 0)
			{
				XN = -XN;
				YN = -YN;
			}

			endX = Math.Floor(XN + 0.5);
			endY = Math.Floor(YN + 0.5);

			XM = XM0 - 0.5;
			YM = YM0 - 1.0;

			f     = DYM*XM*XM + cc*XM*YM + DXM*YM*YM + Vdiff;
			Hdiff = bb + DXM - cc*XM0 - bb*YM0 + fxy;
			Hsame = aa - aa*XM0 - cc*YM0 + cc + cc;
			
			while((Math.Abs(XM0 - endX) > 1) || (Math.Abs(YM0 - endY) > 1))
			{
				newPoint = new Vector3((float)(XM0*pixelscale),(float)YM0,0.0f);
				oldPoint = AddPoint(newPoint,oldPoint);

				YM0 = YM0 - 1.0;
                
				if(f < 0)
				{
					f += Hdiff;
				}
				else
				{
					XM0 = XM0 - 1.0;
					f += Hdiff + Hsame;
					Hdiff += cc;
					Hsame += aa;
				}
				Hdiff += bb;
				Hsame += cc;
			}
 
			if((XM0 != endX) || (YM0 != endY)) 
			{
				newPoint = new Vector3((float)(XM0*pixelscale),(float)YM0,0.0f);
				oldPoint = AddPoint(newPoint,oldPoint);
			}
			
			XM0 = endX;
			YM0 = endY;

			//Fourth arc
			endX = Math.Floor(-Xm1 + 0.5);
			endY = Math.Floor(-Xm0 + 0.5);

			XM = XM0 - 1.0;
			YM = YM0 - 0.5;

			f     = DYM*XM*XM + cc*XM*YM + DXM*YM*YM + Vdiff;
			Hdiff = aa + DYM - aa*XM0 - cc*YM0 + fxy;
			Hsame = bb - cc*XM0 - bb*YM0 + cc + cc;
            
			while((Math.Abs(XM0 - endX) > 1) || (Math.Abs(YM0 - endY) > 1))
			{
				newPoint = new Vector3((float)(XM0*pixelscale),(float)YM0,0.0f);
				oldPoint = AddPoint(newPoint,oldPoint);

				XM0 = XM0 - 1.0;

				if(f > 0)
				{
					f += Hdiff;
				}
				else
				{
					YM0 = YM0 - 1.0;
					f += Hdiff + Hsame;
					Hdiff += cc;
					Hsame += bb;
				}
				Hdiff += aa;
				Hsame += cc;
			}
            
			// The fourth arc's end point is not added here; the mirrored copy of the start point
			// supplies it.
			if((XM0 != endX) || (YM0 != endY)) 
			{
				newPoint = new Vector3((float)(XM0*pixelscale),(float)YM0,0.0f);
				oldPoint = AddPoint(newPoint,oldPoint);
			}

			//Mirror the half ellipse through the origin
			int count = ellipseMesh.Count;
			// count is read before the loop, so only the half outline is mirrored, and re-adding
			// element 0 afterwards closes the loop.
			for(int i=0; i<count; ++i)
			{
				Vector3 tmpVector = (Vector3)ellipseMesh[i];
				ellipseMesh.Add(new Vector3(-tmpVector.X,-tmpVector.Y,0.0f));
			}

			ellipseMesh.Add(ellipseMesh[0]);
		}

		/// <summary>
		/// Returns newPoint so the caller can track the last point; a repeat of prevPoint adds
		/// nothing, which drops the first arc's duplicate of the start point. With prevPoint (0,0)
		/// and newPoint (3,4) the length is 5, so (0.6,0.8), (1.2,1.6), (1.8,2.4), (2.4,3.2) and
		/// then (3,4) are added.
		/// </summary>
		public Vector3 AddPoint(Vector3 newPoint, Vector3 prevPoint)
		{
			float slopeX;
			float slopeY;
			int numToAdd, i;

			if(prevPoint != newPoint)
			{
				Vector3 tempVector = newPoint - prevPoint;
				// The length is truncated, so gaps shorter than 2 units get no filler points.
				numToAdd = (int)tempVector.Length();
				
				if(numToAdd <= 1)
				{
					ellipseMesh.Add(newPoint);
				}
				else
				{
					slopeX = (newPoint.X-prevPoint.X)/numToAdd;
					slopeY = (newPoint.Y-prevPoint.Y)/numToAdd;

					for(i=1; i<numToAdd; ++i)
					{
						// prevPoint is a struct copy, so stepping it here changes neither the
						// caller's value nor the points already stored.
						prevPoint.X += slopeX;
						prevPoint.Y += slopeY;
					
						ellipseMesh.Add(prevPoint);
					}
					ellipseMesh.Add(newPoint);
				}
			}

			return newPoint;
		}
	}
}
