/*
 * Models a polyline curve whose vertices carry a running arc length and, for some of them, a
 * scalar value, and lets callers address any spot on it by a fractional vertex index. Curve owns
 * the vertex list and the sub-list of valued vertices. Add and the Reparametrize methods keep each
 * vertex's index, arcLength and valuedindex in step with those lists. Point holds a Curve
 * reference and a fractional index, and turns it into position, arc length or value by linear
 * interpolation between the vertices around it. On top of this sit nearest-point searches,
 * Laplacian smoothing, curve arithmetic that splines its result into a GraphicsPath, and tangent
 * averaging through two helper classes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;

namespace Curves
{
	/// <summary>
	/// Vertices must be added in order along the curve, since each arc length builds on its
	/// predecessor's. Point.Value's setter searches for the first valued vertex whose value is not
	/// below its target, so values are expected to rise along the valued list.
	/// </summary>
	public class Curve
	{
		#region Private data
		/// <summary>
		/// Every vertex in curve order; each vertex's index field equals its position here.
		/// </summary>
		private ArrayList vertices = new ArrayList();
		/// <summary>
		/// Vertices that carry a value, in curve order; each one's valuedindex equals its position
		/// here, which is what makes HasValue true.
		/// </summary>
		private ArrayList valuedvertices = new ArrayList();
		/// <summary>
		/// Spline through the vertices, rebuilt by spline(); starts as an empty path.
		/// </summary>
		private GraphicsPath path = new GraphicsPath();
		/// <summary>
		/// Outline of path stroked at widenedPathThickness; computeWidenedPath disposes and
		/// replaces it.
		/// </summary>
		public GraphicsPath widenedPath;
		/// <summary>
		/// -1 marks that no widened path exists yet, so the first computeWidenedPath call with any
		/// thickness builds one.
		/// </summary>
		private int widenedPathThickness = -1;
		#endregion

		public Curve()
		{
		}

		/// <summary>
		/// Writes the vertex count and each vertex's index and coordinates to the console.
		/// </summary>
		public void Dump()
		{
			Console.WriteLine("Curve Dump: "+vertices.Count);
			foreach (Vertex v in vertices)
			{
				Console.WriteLine(String.Format("{0} {1} {2}",v.index,v.X,v.Y));
			}
		}
		/// <summary>
		/// Copies the vertices of other whose flag in goodOnes is true, keeping their values;
		/// goodOnes needs an entry for every vertex of other. The copies are renumbered, so their
		/// indices and arc lengths count only the kept vertices.
		/// </summary>
		public Curve(Curve other,bool[] goodOnes)
		{
			for(int i=0;i<other.VerticesCount();i++)
			{
				if(goodOnes[i])
				{
					Vertex v = other.VertexAt(i);
					if(v.HasValue)
						Add(v.X,v.Y,v.Value);
					else
						Add(v.X,v.Y);
				}
			}
		}
		/// <summary>
		/// Builds the piece of other between the points whose values are valueStart and valueEnd.
		/// It adds a new vertex at each of those points and copies other's vertices that lie
		/// between them. Both points are placed through Point.Value's setter, so the values are
		/// clamped to other's valued range. Vertices are appended without renumbering, so the full
		/// Reparametrize and ReparametrizeValued calls at the end give them their indices, arc
		/// lengths and valued status.
		/// </summary>
		public Curve(Curve other,float valueStart, float valueEnd)
		{
			Point start = new Point(other);
			Point end = new Point(other);
			start.Value = valueStart;
			end.Value = valueEnd;
			
			
			//First vertex
			Vertex v0 = new Vertex(start.X,start.Y,valueStart);
			vertices.Add(v0);
			valuedvertices.Add(v0);

			Vertex tmp1,tmp2;
			float tval;
			start.GetClosestVertices(out tmp1,out tmp2,out tval);
			
			// tmp2 is the vertex that ends start's segment, and the end point's tmp1 is the vertex
			// that begins end's segment. Example: a start at index 1.3 and an end at 4.6 copy
			// vertices 2, 3 and 4.
			int i=(int) tmp2.Index;
			end.GetClosestVertices(out tmp1,out tmp2,out tval);
			int enditer=(int)tmp1.Index;
			
			for(;i<=enditer;i++)
			{
				tmp1 = (Vertex) other.vertices[i];
				if(tmp1.HasValue)
				{
					tmp2 = new Vertex(tmp1.X,tmp1.Y,tmp1.Value);
					vertices.Add(tmp2);
					valuedvertices.Add(tmp2);
				}
				else
				{
					tmp2 = new Vertex(tmp1.X,tmp1.Y);
					vertices.Add(tmp2);
				}
			}
			
			//Last vertex
			Vertex v1 = new Vertex(end.X,end.Y,valueEnd);
			vertices.Add(v1);
			valuedvertices.Add(v1);
			
			Reparametrize(0,vertices.Count-1);
			ReparametrizeValued(0,valuedvertices.Count-1);
		}

		public GraphicsPath Path
		{
			get {return path;}
	    }

		/// <summary>
		/// Replaces path with a cardinal spline through every vertex. An empty curve, or one whose
		/// total arc length is under 3, leaves path unchanged; the length test also ensures
		/// AddCurve gets at least two points. The old path is disposed only after the new one is in
		/// place.
		/// </summary>
		public void spline()
		{
			if (vertices.Count == 0)
				return;
			if (((Vertex) vertices[vertices.Count-1]).arcLength < 3)
				return;
			
            PointF[] points = new PointF[vertices.Count];
            for (int i = 0; i < vertices.Count; ++i)
                points[i] = new PointF(((Vertex)vertices[i]).X, ((Vertex)vertices[i]).Y);

			GraphicsPath tmp = path;
			path = new GraphicsPath();
			path.AddCurve(points);
		    
			if(tmp!=null)
				tmp.Dispose();
		}

		public void computeWidenedPath(int thickness)
		{
			if(thickness!=widenedPathThickness)  //don't have to recreate if thickness unchanged
			{
				// GraphicsPath.Widen changes the path it is called on, so it is applied to a clone
				// of path. The round joins and caps give the outline rounded corners and ends.
				Pen pen=new Pen(Color.FromArgb(255,Color.SteelBlue),thickness);
				pen.LineJoin = LineJoin.Round;
				pen.EndCap = LineCap.Round;
				pen.StartCap = LineCap.Round;
				if(widenedPath!=null)
					widenedPath.Dispose();
				widenedPath = (GraphicsPath) path.Clone();
				widenedPath.Widen(pen);
				pen.Dispose();
				widenedPathThickness = thickness;
			}

		}

		/// <summary>
		/// Appends to both lists and renumbers only the new last entries, so the new arc length is
		/// the predecessor's plus the distance between them.
		/// </summary>
		public void Add(float x, float y, float value)
		{
			Vertex v = new Vertex(x,y,value);
			vertices.Add(v);
			valuedvertices.Add(v);
			Reparametrize(vertices.Count-1,vertices.Count-1);
			ReparametrizeValued(valuedvertices.Count-1,valuedvertices.Count-1);
		}
		public void Insert(int index,float x, float y, float value)
		{
			Vertex v = new Vertex(x,y,value);
			vertices.Add(v);
			valuedvertices.Add(v);
			Reparametrize(vertices.Count-1,vertices.Count-1);
			ReparametrizeValued(valuedvertices.Count-1,valuedvertices.Count-1);
		}

		
		/// <summary>
		/// Adds a vertex without a value: its valuedindex stays -1, so HasValue is false and Value
		/// reads 0.
		/// </summary>
		internal void Add(float x, float y)
		{
			vertices.Add(new Vertex(x,y));
			Reparametrize(vertices.Count-1,vertices.Count-1);
		}
		/// <summary>
		/// The inserted vertex and every one after it are renumbered and take new arc lengths.
		/// </summary>
		internal void Insert(int index, float x, float y)
		{
			vertices.Insert(index,new Vertex(x,y));
			// valuedvertices is not touched, so valued vertices keep their valuedindex; only their
			// index and arcLength shift.
			Reparametrize(index,vertices.Count-1);
		}

		/// <summary>
		/// Recomputes index and the running arcLength for positions from through to, carrying on
		/// from the vertex before from (0 when from is 0). Example: vertices (0,0), (3,4) and
		/// (3,10) get arc lengths 0, 5 and 11. Later vertices are not updated, so a caller that
		/// changes an earlier vertex must pass the last position as to.
		/// </summary>
		private void Reparametrize(int from,int to)
		{
			Vertex prevVertex;
			Vertex crtVertex;
			float dist;
			
			if(from>0)
			{
				crtVertex = (Vertex)vertices[from-1];
				dist = crtVertex.arcLength;
			}
			else
			{
				crtVertex = null;
				dist = 0.0f;
			}
			
			for(int i=from;i<=to;i++)
			{
				prevVertex = crtVertex;
				crtVertex = (Vertex)vertices[i];
				crtVertex.index = i;
				if(prevVertex!=null)
				{
					dist+=(float)Math.Sqrt((crtVertex.X-prevVertex.X)*
								(crtVertex.X-prevVertex.X)+
								(crtVertex.Y-prevVertex.Y)*
								(crtVertex.Y-prevVertex.Y));
				}
				crtVertex.arcLength = dist;
			}
		}
		/// <summary>
		/// A vertex that never passes through here keeps valuedindex -1 and reports no value.
		/// </summary>
		private void ReparametrizeValued(int from,int to)
		{
			for(int i=from;i<=to;i++)
			{
				((Vertex)valuedvertices[i]).valuedindex=i;
			}
		}		
		/// <summary>
		/// Lets foreach walk the vertices in curve order.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			for(int i=0;i<vertices.Count;i++)
				yield return vertices[i];
		}
		public int VerticesCount()
		{
			return vertices.Count;
		}
		/// <summary>
		/// Returns null instead of throwing when the index is out of range.
		/// </summary>
		public Vertex VertexAt(int index)
		{
			if(index<0  || index>=vertices.Count)
				return null;
			return (Vertex)vertices[index];
		}

		public int ValuedVerticesCount()
		{
			return valuedvertices.Count;
		}
		/// <summary>
		/// Unlike VertexAt, an index out of range throws from the ArrayList indexer.
		/// </summary>
		public Vertex ValuedVertexAt(int valuedIndex)
		{
			return (Vertex)valuedvertices[valuedIndex];
		}
		/// <summary>
		/// Total arc length, read from the last vertex; the curve needs at least one vertex, since
		/// VertexAt(-1) returns null.
		/// </summary>
		public float Length()
		{
			return VertexAt(VerticesCount()-1).arcLength;
		}

		/// <summary>
		/// Projects (x,y) onto each segment and keeps the closest foot as a fractional index i-1+t,
		/// comparing squared distances. A projection past a segment's end counts as that segment's
		/// end vertex. Example: for the segment (0,0)-(10,0) and the query (4,3), t = 0.4 and the
		/// squared distance is 9, which beats 25 at the first vertex, so the index is 0.4. Returns
		/// null for fewer than two vertices.
		/// </summary>
		public Point GetClosestPoint(float x, float y)
		{
			int n = VerticesCount();
			if(n<2)
				return null;
			
			float t;
			float bestdist,dist;
			float closestX,closestY;
			
			float pIndex=0.0f;
			
			int i;
			Vertex v1;
			Vertex v0 = VertexAt(0);

			bestdist = ((v0.X-x)*(v0.X-x)+(v0.Y-y)*(v0.Y-y));
			for(i=1;i<n;i++)
			{
				v1 = v0;
				v0 = VertexAt(i);
				t = project(x,y,v1.X,v1.Y,v0.X,v0.Y);
				// A foot before the segment start is skipped because that spot is covered by the
				// previous segment's end or by the first vertex's distance.
				if(t<0)
					continue;
				else if (t>1)
				{
					t=1;
					closestX = v0.X;
					closestY = v0.Y;
				}
				else
				{
					closestX = v1.X + (v0.X-v1.X)*t;
					closestY = v1.Y + (v0.Y-v1.Y)*t;
				}
				
				dist = (closestX-x)*(closestX-x)+(closestY-y)*(closestY-y);
				if (dist<bestdist)
				{
					bestdist = dist;
					pIndex = i-1+t;
				}
			}
			
			Point retval = new Point(this);
			retval.Index=pIndex;
			return retval;
		}

		/// <summary>
		/// Unclamped parameter of the perpendicular foot from (x,y) on the line through the two
		/// points: 0 at the first point and 1 at the second. A zero-length segment yields 0.
		/// </summary>
		private float project(float x, float y,
							  float x0, float y0,
							  float x1, float y1)
		{
			float a1=x1-x0,b1=y1-y0;
			if(a1==0.0 && b1==0.0)  //degenerate
				return 0.0f;
			return ((x-x0)*a1+(y-y0)*b1)/(a1*a1+b1*b1);
		}
		
		/// <summary>
		/// The same projection in a space whose third axis is arc length times k, with z as the
		/// query's arc length. The start and end Points supply x, y and arc length by
		/// interpolation. With k equal to 0 this reduces to the 2D projection.
		/// </summary>
		private float project3D(float x, float y, float z,
								Point start,Point end,
								float k)
		{
			float a1 = x-start.X;
			float b1 = y-start.Y;
			float c1 = k*(z-start.ArcLength);
			float a2 = end.X-start.X;
			float b2 = end.Y-start.Y;
			float c2 = k*(end.ArcLength-start.ArcLength);
			float den = a2*a2+b2*b2+c2*c2;
			if(den<0.000001)  //degenerate
				return 0.0f;
			return (a1*a2+b1*b2+c1*c2)/den;
		}

		/// <summary>
		/// Finds the nearest spot to (x,y,z) between start and end in the (x, y, k·arc length)
		/// space and returns its distance in d. Both points must share a segment, or end must sit
		/// exactly on the vertex that closes start's segment. For example, start 2.3 with end 2.8
		/// or 3.0 passes, while start 2.3 with end 3.5 throws.
		/// </summary>
		public Point GetClosest3DPointToLine(float x, float y, float z,
											 Point start, Point end, float k,
											 out float d)
		{
			if(Math.Floor(start.Index)!=Math.Floor(end.Index))
				if(!(Math.Floor(start.Index)==Math.Floor(end.Index)-1
				   && Math.Floor(end.Index)== end.Index))
				throw(new Exception("Points should lie on the same line segment!"));
				
			
			float tx,ty,tz,td;
			float t = project3D(x,y,z,start,end,k);
			// Outside the piece the nearer endpoint wins, and the caller's own start or end object
			// is returned, not a copy; tz is reused to hold the distance to end.
			if(t<0 || t>1)
			{
				tx = x-start.X;
				ty = y-start.Y;
				tz = k*(z-start.ArcLength);
				td = (float)Math.Sqrt(tx*tx+ty*ty+tz*tz);
				tx = x-end.X;
				ty = y-end.Y;
				tz = k*(z-end.ArcLength);
				tz = (float)Math.Sqrt(tx*tx+ty*ty+tz*tz);
				if(td<tz)
				{
					d=td;
					return start;
				}
				else
				{
					d=tz;
					return end;
				}
					
			}
			Point retval = new Point(this);
			// Arc length is linear along a straight segment, so interpolating it by t places the
			// point; d is then measured from the point's interpolated position.
			retval.ArcLength = start.ArcLength+t*(end.ArcLength-start.ArcLength);
			tx = x-retval.X;
			ty = y-retval.Y;
			tz = k*(z-retval.ArcLength);
			d = (float)Math.Sqrt(tx*tx+ty*ty+tz*tz);
			return retval;
		}

		//A slow, brute-force method (probably overlooking some subtle CG trick)
		public Point GetClosest3DPoint(float x, float y, float z,
									   Point start, Point end, float k,
									   out float dist)
		{
			// Tests every whole segment from the vertex after start to the vertex at or before
			// end, then the partial pieces from start to that first vertex and from the last
			// vertex to end. Example: start 1.4 and end 4.6 test segments 2-3 and 3-4, then 1.4-2
			// and 4-4.6.
			int begin = (int)(Math.Floor(start.Index)+1);
			int finish = (int)Math.Floor(end.Index);
			Point p = null;
			dist = float.MaxValue;

			Point tmpp;
			float tmpd;
			Point vertex0 = new Point(this);
			Point vertex1 = new Point(this);
			for(int i=begin;i<finish;i++)
			{
				vertex0.Index=i;
				vertex1.Index=i+1;
				tmpp = GetClosest3DPointToLine(x,y,z,vertex0,vertex1,k,out tmpd);
				if(tmpd<dist)
				{
					dist = tmpd;
					// Copied because GetClosest3DPointToLine may return vertex0 or vertex1, which
					// the loop then moves to later segments.
					p = new Point(tmpp);
				}
			}
			
			Point endPoint = new Point(this);
			endPoint.Index = begin;
			tmpp = GetClosest3DPointToLine(x,y,z,start,endPoint,k,out tmpd);
			if(tmpd<dist)
			{
				dist = tmpd;
				p = new Point(tmpp);
			}
			endPoint.Index = finish;
			tmpp = GetClosest3DPointToLine(x,y,z,endPoint,end,k,out tmpd);
			if(tmpd<dist)
			{
				dist = tmpd;
				p = new Point(tmpp);
			}
			
			return p;
		}


		/// <summary>
		/// Searches outward from the segment that holds arc length z, first forward and then
		/// backward. The search stops once k times the arc-length gap to the next segment's nearest
		/// end is at least the best distance, since every point on that segment is at least that
		/// far along the third axis. Only the best index is kept in p, which stays at 0 if no
		/// segment is tested.
		/// </summary>
		public Point GetClosest3DPoint(float x, float y, float z, float k)
		{
			float dist = float.MaxValue;

			Point p= new Point(this);
			float tmpd;
			Point tmpp;
			Point left = new Point(this);
			Point right = new Point(this);
			
			// Setting ArcLength clamps z to the curve length and moves left to the matching index;
			// its floor picks the starting segment.
			left.ArcLength = z;
			int idx = (int)Math.Floor(left.Index);
			left.Index = idx;
			right.Index = idx+1;
			int begin = idx;
			while(k*Math.Abs(left.ArcLength-z)<dist
					&& right.Index<VerticesCount())
			{
				tmpp = GetClosest3DPointToLine(x,y,z,left,right,k,out tmpd);
				if(tmpd<dist)
				{
					dist = tmpd;
					p.Index = tmpp.Index;
				}
				left.Index = right.Index;
				right.Index++;
				
			}
			// The backward pass starts with the segment just before the starting one, which the
			// forward pass skipped.
			right.Index = begin;
			left.Index = begin-1;
			while(k*Math.Abs(right.ArcLength-z)<dist
					&& left.Index>=0)
			{
				tmpp = GetClosest3DPointToLine(x,y,z,left,right,k,out tmpd);
				if(tmpd<dist)
				{
					dist = tmpd;
					p.Index = tmpp.Index;
				}
				right.Index = left.Index;
				left.Index--;
				
			}
			
			return p;
		}

		/// <summary>
		/// Axis-aligned box around all vertices, starting from the Int16 range as extremes. With no
		/// vertices those extremes remain, which gives a negative width and height.
		/// </summary>
		public RectangleF GetBounds()
		{
			float minx = Int16.MaxValue, miny=Int16.MaxValue;
			float maxx = Int16.MinValue, maxy=Int16.MinValue;
			Vertex v;
			int n = VerticesCount();
			for(int i=0;i<n;i++)
			{
				v = VertexAt(i);
				if(v.X<minx)
					minx = v.X;
				if(v.X>maxx)
					maxx = v.X;
				if(v.Y<miny)
					miny = v.Y;
				if(v.Y>maxy)
					maxy = v.Y;
			}
			
			return (new RectangleF(minx,miny,maxx-minx,maxy-miny));
		}

		/// <summary>
		/// Truncates to integers and grows the box by grow on each side, plus one pixel so the far
		/// edge is included. Example: bounds (2.7, 3.2, 5.5, 4.0) with grow 1 give (1, 2, 8, 7).
		/// </summary>
		public Rectangle GetIntBounds(int grow)
		{
			RectangleF rect = GetBounds();
			return (new Rectangle((int)rect.X-grow,(int)rect.Y-grow,
				 (int)rect.Width+2*grow+1,(int)rect.Height+2*grow+1));
		}

		/// <summary>
		/// A vertex is kept only if no other vertex has exactly the same X and Y, so every copy of
		/// a repeated position is left out. The pairwise check takes n² steps. Kept vertices are
		/// added back with their Value, so all of them become valued in the result.
		/// </summary>
		public static Curve RemoveDuplicateVertices(Curve originalCurve)
		{
			Curve cleanCurve = new Curve();
			int totalvertices = originalCurve.VerticesCount();
			for(int i=0;i<totalvertices;i++)
			{
				Vertex v1 = originalCurve.VertexAt(i);
				bool addit = true;
				for(int j=0;j<totalvertices;j++)
				{
					if (i==j) continue;
					Vertex v2 = originalCurve.VertexAt(j);
					if (v1.X==v2.X && v1.Y == v2.Y)
						addit=false;
				}
				if(addit)
					cleanCurve.Add(v1.X,v1.Y,v1.Value);
			}

			return cleanCurve;
		}

		/// <summary>
		/// Each iteration makes two passes over the interior vertices and leaves both endpoints
		/// fixed. The first pass moves each vertex by lambda times its Laplacian, and the second
		/// does the same with mu on the first pass's output. The Laplacian weights the previous
		/// neighbour by blendWeightRatio and the next by 1 - blendWeightRatio. Example: neighbours
		/// (0,0) and (2,0) around (1,2) with ratio 0.5 give (0,-2), so lambda 0.33 moves the vertex
		/// to (1, 1.34).
		/// </summary>
		public static Curve GetSmoothedCurve(Curve noisyCurve, float blendWeightRatio, float lambda, float mu, int numIterations)
		{
			// Apply iterations of constrained Laplacian surface smoothing with endpoint conservation
			// Interesting but not public literature: http://citeseer.ist.psu.edu/719095.html			
			if (noisyCurve == null)
				return null;

			Curve lcurve;
			Curve mcurve;

			// Each pass writes one vertex per input vertex, so this count holds for every
			// iteration.
			int noisyCurveVerticesCount = noisyCurve.VerticesCount();

			Vertex averageVertex;

			Curve inputCurve = noisyCurve;
			for (int i = 0; i < numIterations; ++i)
			{
				lcurve = new Curve();
				mcurve = new Curve();

				// Neither pass moves the endpoints, so these equal the original curve's endpoints
				// on every iteration.
				Vertex firstVertex = inputCurve.VertexAt(0);
				Vertex lastVertex = inputCurve.VertexAt(noisyCurveVerticesCount - 1);

				// Add the source curve's first vertex point to the lambda and mu output curves.
				if (firstVertex.HasValue)
				{
					lcurve.Add(firstVertex.X, firstVertex.Y, firstVertex.Value);
					mcurve.Add(firstVertex.X, firstVertex.Y, firstVertex.Value);
				}
				else
				{
					lcurve.Add(firstVertex.X, firstVertex.Y);
					mcurve.Add(firstVertex.X, firstVertex.Y);
				}				

				// Compute the average Laplacians for the interior vertices of the source curve.
				// The Laplacians are multiplied by lambda and added to the lambda interior vertices of the output curve.
				for (int j = 1; j < noisyCurveVerticesCount - 1; ++j)
				{
					averageVertex = inputCurve.VertexAt(j);
					Vector averageLaplacian = (inputCurve.VertexAt(j-1) - averageVertex) * blendWeightRatio + 
												(inputCurve.VertexAt(j+1) - averageVertex) * (1 - blendWeightRatio);                    								
					averageVertex = new Vertex(averageVertex.X + lambda * averageLaplacian.X, averageVertex.Y + lambda * averageLaplacian.Y, averageVertex.Value);					
					// valuedindex is copied only so HasValue reports whether the source vertex had
					// a value, which is then carried into the output.
					averageVertex.valuedindex = inputCurve.VertexAt(j).valuedindex;
					
					if (averageVertex.HasValue)				
						lcurve.Add(averageVertex.X, averageVertex.Y, averageVertex.Value);		
					else
						lcurve.Add(averageVertex.X, averageVertex.Y);
				}

				// Add the source curve's last vertex point to the lambda output curve.
				if (lastVertex.HasValue)
					lcurve.Add(lastVertex.X, lastVertex.Y, lastVertex.Value);
				else
					lcurve.Add(lastVertex.X, lastVertex.Y);


				// Compute the average Laplacians for the interior vertices of the lambda curve.
				// The Laplacians are multiplied by mu and added to the interior vertices of the mu output curve.
				for (int j = 1; j < noisyCurveVerticesCount - 1; ++j)
				{
					averageVertex = lcurve.VertexAt(j);
                    Vector averageLaplacian = (lcurve.VertexAt(j-1) - averageVertex) * blendWeightRatio + 
												(lcurve.VertexAt(j+1) - averageVertex) * (1 - blendWeightRatio);                    								
					averageVertex = new Vertex(averageVertex.X + mu * averageLaplacian.X, averageVertex.Y + mu * averageLaplacian.Y, averageVertex.Value);					
					averageVertex.valuedindex = lcurve.VertexAt(j).valuedindex;

					if (averageVertex.HasValue)
						mcurve.Add(averageVertex.X, averageVertex.Y, averageVertex.Value);					
					else
						mcurve.Add(averageVertex.X, averageVertex.Y);
				}

				// Add the source curve's last vertex point to the mu output curve.
				if (lastVertex.HasValue)
					mcurve.Add(lastVertex.X, lastVertex.Y, lastVertex.Value);				
				else
					mcurve.Add(lastVertex.X, lastVertex.Y);

				// The mu curve feeds the next iteration; the lambda curve is dropped.
				inputCurve = mcurve;
			}

			return inputCurve;
		}

		/// <summary>
		/// Uses even neighbour weights, lambda 0.33 and a negative mu of -0.34, so the second pass
		/// of each iteration pushes points back against the first.
		/// </summary>
		public static Curve GetSmoothedCurve(Curve noisyCurve, int iters)
		{
			// Apply iterations of constrained Laplacian surface smoothing with endpoint conservation
			// Interesting but not public literature: http://citeseer.ist.psu.edu/719095.html			
			return GetSmoothedCurve(noisyCurve, 0.5f, 0.33f, -0.34f, 190);
		}
		
		/// <summary>
		/// Adds to each vertex of curve1 the position of the point on curve2 that has the same
		/// value, found through Point.Value's setter. So curve2 needs valued vertices, and values
		/// outside its range are clamped. A vertex without a value uses its stored Value, which is
		/// 0 for one built by Add(x,y). The result keeps curve1's values and is splined.
		/// </summary>
		public static Curve operator+(Curve curve1,Curve curve2)
		{
			Curve result = new Curve();
			int n = curve1.VerticesCount();
			Vertex v1;
			float val;
			Point p = new Point(curve2);
			for(int i=0;i<n;i++)
			{
				v1 = curve1.VertexAt(i);
				val = v1.Value;
				p.Value = val;
				if(v1.HasValue)
					result.Add(v1.X+p.X,v1.Y+p.Y,val);
				else
					result.Add(v1.X+p.X,v1.Y+p.Y);
			}
			
			result.spline();
			return result;
		}
		/// <summary>
		/// Same as the curve sum but subtracts curve2's matching position; returns null if either
		/// curve is null.
		/// </summary>
		public static Curve operator-(Curve curve1,Curve curve2)
		{
			if(curve1==null || curve2==null)
				return null;
			Curve result = new Curve();
			int n = curve1.VerticesCount();
			Vertex v1;
			float val;
			Point p = new Point(curve2);
			for(int i=0;i<n;i++)
			{
				v1 = curve1.VertexAt(i);
				val = v1.Value;
				p.Value = val;
				if(v1.HasValue)
					result.Add(v1.X-p.X,v1.Y-p.Y,val);
				else
					result.Add(v1.X-p.X,v1.Y-p.Y);
			}
			
			result.spline();
			return result;
		}
		/// <summary>
		/// Scales every vertex about the origin; values are kept and the result is splined.
		/// </summary>
		public static Curve operator*(Curve curve,float mul)
		{
			Curve result = new Curve();
			{
				int n = curve.VerticesCount();
				Vertex v;
				for(int i=0;i<n;i++)
				{
					v = curve.VertexAt(i);
					if(v.HasValue)
						result.Add(v.X*mul,v.Y*mul,v.Value);
					else
						result.Add(v.X*mul,v.Y*mul);
				}
			}
			
			result.spline();
			return result;
		}

		/// <summary>
		/// Shifts every vertex by translate and splines the result; a null curve gives null.
		/// </summary>
		public static Curve operator+(Curve curve, PointF translate)
		{
			if(curve==null)
				return null;
			Curve result = new Curve();
			{
				int n = curve.VerticesCount();
				Vertex v;
				for(int i=0;i<n;i++)
				{
					v = curve.VertexAt(i);
					if(v.HasValue)
						result.Add(v.X+translate.X,v.Y+translate.Y,v.Value);
					else
						result.Add(v.X+translate.X,v.Y+translate.Y);
				}
			}
			
			result.spline();
			return result;
		}
		
		/// <summary>
		/// Builds the curve from p1 to p2: p1's position and value, then this curve's vertices from
		/// the one after p1's segment start through the one that starts p2's segment, then p2.
		/// Example: p1 at 1.3 and p2 at 4.6 put vertices 2, 3 and 4 between them. Both ends are
		/// read through Point.Value, so this curve needs at least two valued vertices.
		/// </summary>
		public Curve subCurve(Point p1,Point p2)
		{
			Curve result = new Curve();
			result.Add(p1.X,p1.Y,p1.Value);
			Vertex v0,v1,v2;
			float tmp;
			p1.GetClosestVertices(out v1,out v0,out tmp);
			p2.GetClosestVertices(out v2, out v1,out tmp);
			{
				Vertex v;
				for(int i=v0.index;i<=v2.index;i++)
				{
					v = VertexAt(i);
					if(v.HasValue)
						result.Add(v.X,v.Y,v.Value);
					else
						result.Add(v.X,v.Y);
				}
			}
			result.Add(p2.X,p2.Y,p2.Value);
			return result;
		}
		
	}
	
	/// <summary>
	/// Position and value are fixed at construction, while index, arcLength and valuedindex are
	/// written by a Curve's Reparametrize methods. A Vertex in two curves would hold whatever the
	/// last renumbering curve set.
	/// </summary>
	public class Vertex
	{
		private float x,y;				//the position of the vertex in 2d space (global timeline)
		private float value;			//the parametrization associated with this vertex
		internal int index;
		internal float arcLength;		//the accumulated 2d curve length at this vertex
		/// <summary>
		/// -1 until ReparametrizeValued places the vertex in a valued list. HasValue reads only
		/// this field, so a vertex built with a value has none until then.
		/// </summary>
		internal int valuedindex=-1;
		
		internal Vertex(float x, float y)
		{
			this.x = x; this.y = y;
			value=0.0f;
		}
		internal Vertex(float x, float y, float value)
		{
			this.x = x; this.y = y;
			this.value = value;
		}

		public bool HasValue
		{
			get {return valuedindex!=-1;}
		}

		public float Value
		{
			get {return value;}
		}
		public float Index
		{
			get {return index;}
		}
		public float ValuedIndex
		{
			get{return valuedindex;}
		}

		public float X
		{
			get {return x;}
		}
		public float Y
		{
			get {return y;}
		}

		/// <summary>
		/// Displacement from v1 to v0.
		/// </summary>
		public static Vector operator-(Vertex v0,Vertex v1)
		{
			return new Vector(v0.x-v1.x,v0.y-v1.y);
		}
	}
	
	/// <summary>
	/// A spot on a curve given as a fractional vertex index: the integer part picks the segment and
	/// the fraction is the linear position along it, so 2.25 is a quarter of the way from vertex 2
	/// to vertex 3. Position, arc length and value are derived from the index on every read, so a
	/// Point follows later changes to its curve.
	/// </summary>
	public class Point
	{	
		private Curve curve;
		private float index;

		/// <summary>
		/// Copies the index but shares the curve reference.
		/// </summary>
		public Point(Point other)
		{
			curve = other.curve;
			index = other.index;
		}
		
		/// <summary>
		/// Starts at index 0, the first vertex.
		/// </summary>
		public Point(Curve curve)
		{
			this.curve = curve;
		}

		public Curve Curve
		{
			get { return curve; }
			set { curve = value; }
		}

		public bool OnCurve
		{
			get { return ( index>=0.0f && index<=curve.VerticesCount()-1 );}
		}


		public float Index
		{
			get { return index;}
			set { index = value;}
		}

		public float Value
		{
			get
			{
				// Interpolates between the valued vertices around the point, taking t from arc
				// length rather than index.
				Vertex v0=null;
				Vertex v1=null;
				float t = 0.0f;
				GetClosestValuedVertices(out v0,out v1,out t);
				return (v0.Value+(v1.Value-v0.Value)*t);
			}
			
			set
			{
				// Clamps the target to the first and last valued values, then finds the pair of
				// valued vertices around it and maps its fraction onto their arc lengths. Example:
				// values 0, 10 and 20 at arc lengths 0, 50 and 100, with the middle vertex at
				// index 5, and a target of 15 give fraction 0.5 and arc length 75. That arc length
				// is then searched from vertex 5.
				float tmpValue = value;
				float min = curve.ValuedVertexAt(0).Value;
				float max = curve.ValuedVertexAt(curve.ValuedVerticesCount()-1).Value;
				if(tmpValue<min) tmpValue=min;
				if(tmpValue>max) tmpValue=max;
				if(tmpValue==max)
				{
						index = curve.ValuedVertexAt(curve.ValuedVerticesCount()-1).index;
						return;
				}

				int n = curve.ValuedVerticesCount();
				float maxvalue=float.MinValue;
				int i=0;
				for(;i<n && maxvalue<tmpValue;i++)
					maxvalue = curve.ValuedVertexAt(i).Value;

				// The loop ends one step past the vertex that reached the target, so i steps back
				// to it and i-1 is the valued vertex before. When the target equals the first
				// value, i stays 1.
				if(i>1) i--;
				float minvalue = curve.ValuedVertexAt(i-1).Value;

				float diff;
				if(minvalue==maxvalue)
					diff = 0;
				else
					diff = (tmpValue-minvalue)/(maxvalue-minvalue);
 
				float minarc = curve.ValuedVertexAt(i-1).arcLength;
				float maxarc = curve.ValuedVertexAt(i).arcLength;
				// Valued vertices at the same arc length leave nothing to interpolate, so the
				// point snaps to the one whose value is nearer the target.
				if(minarc==maxarc)
				{
					if(diff>0.5)
						index=curve.ValuedVertexAt(i).index;
					else
						index=curve.ValuedVertexAt(i-1).index;
					return;
				}

				float a = minarc+ (maxarc-minarc)*diff;
				SetArcLength(a,curve.ValuedVertexAt(i-1).index);
			}
		}

		public float ArcLength
		{
			get
			{
				Vertex v0=null;
				Vertex v1=null;
				float t = 0.0f;
				GetClosestVertices(out v0,out v1,out t);
				return (v0.arcLength+(v1.arcLength-v0.arcLength)*t);
			}
			set
			{
				SetArcLength(value,0);
			}
		}
		
		/// <summary>
		/// Clamps to [0, Length()] and scans from beginSearch for the first vertex whose arc length
		/// is not below the target. beginSearch must be at or before that vertex. Example: with arc
		/// lengths 0, 5 and 11, a target of 8 stops at vertex 2, and the index becomes 1 +
		/// (8-5)/(11-5) = 1.5.
		/// </summary>
		private void SetArcLength(float arclength, int beginSearch)
		{
			if(arclength<0)
				arclength=0;
			if(arclength>curve.Length())
				arclength=curve.Length();
			int n = curve.VerticesCount();
			float maxarc=-1.0f;
			int i=beginSearch;
			for(;i<n && maxarc<arclength;i++)
				maxarc = curve.VertexAt(i).arcLength;
				
			if(i>1) i--;
			float minarc = curve.VertexAt(i-1).arcLength;

			// Equal arc lengths, as for a target of 0 or across a zero-length segment, put the
			// point on the lower vertex.
			if(minarc==maxarc)
			{
				index=i-1;
			}
			else
			{
				index = i-1+(arclength-minarc)/(maxarc-minarc);
			}
		}

		
		
		/// <summary>
		/// Write-only: moves the point onto the given vertex's index.
		/// </summary>
		public Vertex Vertex
		{
			set { index = value.index;}
		}

		/// <summary>
		/// Picks the nearer end of the point's segment; t of exactly 0.5 goes to the later vertex.
		/// </summary>
		public Vertex ClosestVertex
		{
			get
			{
				Vertex v0=null;
				Vertex v1=null;
				float t = 0.0f;
				GetClosestVertices(out v0,out v1,out t);
				if(t<0.5)
					return v0;
				return v1;
			}
		}

		public Vertex ClosestValuedVertex
		{
			get
			{
				Vertex v0=null;
				Vertex v1=null;
				float t = 0.0f;
				GetClosestValuedVertices(out v0,out v1,out t);
				if(t<0.5)
					return v0;
				return v1;
			}
		}
		
		/// <summary>
		/// Clamps the index into [0, count-1] and returns the segment's two vertices with the
		/// fraction t. The last vertex maps to the final segment with t = 1. Example: index 1.25
		/// gives vertices 1 and 2 with t 0.25. With fewer than two vertices both outputs are null,
		/// and callers such as X then throw.
		/// </summary>
		public void GetClosestVertices(out Vertex v0, out Vertex v1, out float t)
		{
			v0 = null;
			v1 = null;
			t = 0.0f;
			if(curve.VerticesCount()<2)
				return;
				
			float vindex = index;
			if (vindex <0)
				vindex = 0.0f;
			if (vindex > curve.VerticesCount()-1)
				vindex = curve.VerticesCount()-1;

			int index_int = (int) vindex;
			if (index_int == curve.VerticesCount()-1)
				index_int--;

			int index_int2 = index_int+1;
			
			v0 = curve.VertexAt(index_int);
			v1 = curve.VertexAt(index_int2);
			t = vindex - index_int;
			return;
		}
		/// <summary>
		/// Picks the first valued vertex from position 1 onward whose curve index is not below the
		/// point's, plus the valued vertex before it. The point must not lie after the last valued
		/// vertex, or i reaches n and ValuedVertexAt(n) throws.
		/// </summary>
		public void GetClosestValuedVertices(out Vertex v0, out Vertex v1, out float t)
		{
			v0 = null;
			v1 = null;
			t = 0.0f;
			if(curve.VerticesCount()<2)
				return;
				
			
			float vindex = index;
			if (vindex <0)
				vindex = 0.0f;
			if (vindex > curve.VerticesCount()-1)
				vindex = curve.VerticesCount()-1;

			int n = curve.ValuedVerticesCount();
			int i=1;
			for(;i<n && curve.ValuedVertexAt(i).index<vindex;i++);

			int index_int = i-1;
			v0 = curve.ValuedVertexAt(index_int);
			v1 = curve.ValuedVertexAt(i);
			float diff = v1.arcLength-v0.arcLength;
			if(diff!=0)
			{
				// t is measured in arc length between the two valued vertices, which may be
				// several segments apart.
				t = ((ArcLength - v0.arcLength)/diff);
			}
			else
			{
				// With no arc length between them, t is 0 only when the point sits exactly on v0.
				if(index==v0.index)
					t=0.0f;
				else
					t=1.0f;
			}
			return;
		}

		public float X
		{
			get
			{
				Vertex v0=null;
				Vertex v1=null;
				float t = 0.0f;
				GetClosestVertices(out v0,out v1,out t);
				return (v0.X+(v1.X-v0.X)*t);
			}
		}

		public float Y
		{
			get
			{
				Vertex v0=null;
				Vertex v1=null;
				float t = 0.0f;
				GetClosestVertices(out v0,out v1,out t);
				return (v0.Y+(v1.Y-v0.Y)*t);
			}
		}

		public static Vector operator-(Point p1, Point p2)
		{
			return new Vector(p1.X-p2.X,p1.Y-p2.Y);
		}

		/// <summary>
		/// Divides the segment's displacement by its arc-length span, which equals its length,
		/// giving a unit vector along the segment. A zero-length segment gives a zero vector. The t
		/// output is discarded and its variable reused.
		/// </summary>
		public Vector ArcLengthTangent
		{
			get
			{
				Vertex v0=null;
				Vertex v1=null;
				float diff = 0.0f;
				GetClosestVertices(out v0,out v1,out diff);
				diff = v1.arcLength-v0.arcLength;
				if(Math.Abs(diff)<0.0000001)
				{
					return new Vector(0.0f,0.0f);
				}
				return (v1-v0)*(1.0f/diff);
			}
		}
		
		/// <summary>
		/// Displacement between the valued vertices around the point per unit of value; zero when
		/// their values are equal.
		/// </summary>
		public Vector ValueTangent
		{
			get
			{
				Vertex v0=null;
				Vertex v1=null;
				float diff = 0.0f;
				GetClosestValuedVertices(out v0,out v1,out diff);
				diff = v1.Value-v0.Value;
				if(Math.Abs(diff)<0.0000001)
				{
					return new Vector(0.0f,0.0f);
				}
				return (v1-v0)*(1.0f/diff);
			}
		}


		/// <summary>
		/// Averages the tangent over start..end, weighting each piece by its span in the helper's
		/// parameter. Example: with arc lengths 0, 4, 10 and 14, start 0.5 and end 2.25 take the
		/// tangent at start with weight 2, the mid-segment 1-2 tangent with weight 6, and the end
		/// tangent with weight 1, all divided by 9. Points on different curves give null.
		/// </summary>
		private static Vector averageTangent(Point start,Point end,IAveTangentHelper helper)
		{
			if(start.Curve!=end.Curve)
				return null;
			Curve curve = start.Curve;
			Vertex v0,v1,vs,ve;
			float tmp;
			end.GetClosestVertices(out v0,out v1,out tmp);
			start.GetClosestVertices(out vs,out ve,out tmp);
			
			Vector retval;

			if(vs==v0)
			{
				retval = helper.getTangent(start);
			}
			else
			{
				retval = new Vector(0.0f,0.0f);
				float den = 0.0f;
				float mul = helper.getParameter(ve)-helper.getParameter(start);
				Vector v = helper.getTangent(start)*mul;
				// The walk only moves forward, so start must lie at or before end's segment.
				while(vs!=v0)
				{
					retval+=v;
					den+=mul;
					vs=ve;
					
					ve = curve.VertexAt((int)ve.Index+1);
					Point mid = new Point(curve);
					mid.Index = vs.Index + 0.5f;
					mul= helper.getParameter(ve)-helper.getParameter(vs);
					v = helper.getTangent(mid)*mul;
				}
				
				// The tangent computed on the final loop pass belongs to end's segment and is
				// replaced by the tangent at end, weighted by the span from v0 to end.
				mul = helper.getParameter(end)-helper.getParameter(v0);
				v = helper.getTangent(end)*mul;
				retval+=v;
				den+=mul;
				retval*=(1.0f/den);
			}
			return retval;
		}

		public static Vector arcLengthAverageTangent(Point start, Point end)
		{
			return averageTangent(start,end,new ArcLengthAveTangentHelper());
		}
		public static Vector valueAverageTangent(Point start, Point end)
		{
			return averageTangent(start,end, new ValueAveTangentHelper());
		}

	}
	/// <summary>
	/// 2D displacement. The parameterless constructor gives NaN components, and Normalized of a
	/// zero vector also gives NaN, as float 0/0 does.
	/// </summary>
	public class Vector
	{
		private float dx,dy;
		
		public Vector(float x, float y)
		{
			dx = x;
			dy = y;
		}
		
		public Vector()
		{
			dx = float.NaN;
			dy = float.NaN;
		}

		public float LengthSquared
		{
			get 
			{ 
				return dx*dx+dy*dy;
			}
		}
		public float Length
		{
			get 
			{ 
				return (float)Math.Sqrt(LengthSquared);
			}
		}
		public Vector Normalized
		{
			get 
			{ 
				float l = Length;
				return new Vector(dx/l,dy/l);
			}
		}

		public static Vector operator+(Vector a,Vector b)
		{
			return new Vector(a.dx+b.dx,a.dy+b.dy);
		}
		
		public static Vector operator-(Vector a,Vector b)
		{
			return new Vector(a.dx-b.dx,a.dy-b.dy);
		}

		public static Vector operator*(Vector a, float s)
		{
			return new Vector(a.dx*s,a.dy*s);
		}

		/// <summary>
		/// Dot product.
		/// </summary>
		public static float operator*(Vector a, Vector b)
		{
			return (a.dx*b.dx+a.dy*b.dy);
		}

		public float X
		{
			get {return dx;}
		}

		public float Y
		{
			get {return dy;}
		}
		
	}
	
	
	/// <summary>
	/// Supplies arc-length tangents and parameters to averageTangent.
	/// </summary>
	internal class ArcLengthAveTangentHelper: IAveTangentHelper
	{
		public Vector getTangent(Point p)
		{
			return p.ArcLengthTangent;
		}
		public float getParameter(Point p)
		{
			return p.ArcLength;
		}
		public float getParameter(Vertex v)
		{
			return v.arcLength;
		}
	}
	/// <summary>
	/// Supplies value tangents and values to averageTangent.
	/// </summary>
	internal class ValueAveTangentHelper: IAveTangentHelper
	{
		public Vector getTangent(Point p)
		{
			return p.ValueTangent;
		}
		public float getParameter(Point p)
		{
			return p.Value;
		}
		public float getParameter(Vertex v)
		{
			return v.Value;
		}
	}
}
