/*
 * Tests the animation manager, the Curves geometry (points, closest-point queries, sub-curves,
 * smoothing, arithmetic, painting) and the curve draggers. The animation tests stop the manager's
 * own thread so that each pass comes only from the test's Update(t) calls, and they count update
 * and end callbacks. The curve tests build polylines from (x, y, value) triples and check the
 * expected numbers. The helper curves Line and Cusp are shared with the dragger tests, which feed
 * a pointer path and check the value under it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AnimationLib;
using Curves;
using Curves.Acceleration;
using Curves.Dragging;
using Xunit;
using CPoint = Curves.Point;

public class LibraryTests
{
	// ---------- AnimationLib ----------

	// A manager whose background thread is gone, so only the test's Update(t) calls drive it.
	static AnimationManager StoppedManager()
	{
		var m = new AnimationManager();
		// Stop is followed by a join of the private thread field mainT, for up to 5 s, so that no
		// background pass can race with the test's own Update calls. The reflection lookup depends
		// on that field name.
		m.Stop();
		((Thread)typeof(AnimationManager).GetField("mainT", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m)).Join(5000);
		return m;
	}

	// Fresh arrays every time: Add shifts the start offsets in place.
	static AnimationObject Anim(string[] names, double[] starts, double[] spans, double[] v0, double[] v1,
		AnimationCallback upd, AnimationCallback end)
	{
		return new AnimationObject(null, names, starts, spans, v0, v1, upd, end);
	}

	[Fact]
	public void Animation_TwoChannelsInterpolateAndEndOnceWithFinalValues()
	{
		var m = StoppedManager();
		int updates = 0, ends = 0;
		double[] endValues = null;
		// Channel x runs from 0 to 10 over 0–100 ms. Channel y starts at 50 ms and runs from 100
		// to 0 over 200 ms, so it ends at 250 ms.
		var ao = Anim(new[] { "x", "y" }, new double[] { 0, 50 }, new double[] { 100, 200 },
			new double[] { 0, 100 }, new double[] { 10, 0 },
			a => updates++, a => { ends++; endValues = (double[])a.values.Clone(); });
		m.Add(ao);
		double t0 = ao.startT;

		// At 25 ms x is 25/100 of the way to 10, which gives 2.5, and y has not started yet.
		m.Update(t0 + 25);
		Assert.Equal(2.5, ao.values[0], 6);
		Assert.Equal(new[] { true, false }, ao.active);
		// At 150 ms x has finished at 10, and y is (150 − 50)/200 = half way from 100 to 0, which
		// gives 50.
		m.Update(t0 + 150);
		Assert.Equal(10, ao.values[0], 6);
		Assert.Equal(50, ao.values[1], 6);
		Assert.Equal(2, updates);
		Assert.Equal(0, ends);

		// Past 250 ms both channels are over. Across these passes the end callback must fire
		// exactly once with the target values, no further update callback may fire, and the object
		// must leave the manager.
		m.Update(t0 + 300);
		m.Update(t0 + 400);
		m.Update(t0 + 500);
		Assert.Equal(1, ends);
		Assert.Equal(new double[] { 10, 0 }, endValues);
		Assert.Equal(2, updates);
		Assert.Equal(0, m.Count);
	}

	[Fact]
	public void Animation_LoopingChannelWrapsWithinRangeAndNeverExpires()
	{
		var m = StoppedManager();
		int ends = 0;
		// channel 0 loops 0..10 every 100 ms; channel 1 is a finite 50 ms ramp
		var ao = Anim(new[] { "loop", "once" }, new double[] { 0, 0 }, new double[] { -100, 50 },
			new double[] { 0, 0 }, new double[] { 10, 1 }, null, a => ends++);
		m.Add(ao);
		double t0 = ao.startT;
		// Steps of 7 ms over a whole second hit many phases of the loop, and the value must stay
		// within 0..10 at each of them.
		for (int dt = 0; dt <= 1000; dt += 7)
		{
			m.Update(t0 + dt);
			Assert.InRange(ao.values[0], 0, 10);
		}
		// 250 mod 100 = 50, so the loop is half way to 10, giving 5. At 1030 ms, 30 mod 100 gives
		// 3, while the 50 ms ramp stays at its end value of 1.
		m.Update(t0 + 250);
		Assert.Equal(5, ao.values[0], 6);
		m.Update(t0 + 1030);
		Assert.Equal(3, ao.values[0], 6);
		Assert.Equal(1, ao.values[1], 6);
		Assert.Equal(0, ends);
		Assert.False(ao.expired);
		Assert.Equal(1, m.Count);
	}

	[Fact]
	public void Animation_CancelRemovesActiveObjectByChannelName()
	{
		var m = StoppedManager();
		int aUpdates = 0, bUpdates = 0, ends = 0;
		var a = Anim(new[] { "fade", "move" }, new double[] { 0, 0 }, new double[] { 100, 100 },
			new double[] { 0, 0 }, new double[] { 1, 1 }, o => aUpdates++, o => ends++);
		var b = Anim(new[] { "zoom" }, new double[] { 0 }, new double[] { 100 },
			new double[] { 0 }, new double[] { 1 }, o => bUpdates++, o => ends++);
		var late = Anim(new[] { "late" }, new double[] { 10000 }, new double[] { 100 },
			new double[] { 0 }, new double[] { 1 }, null, o => ends++);
		m.Add(a); m.Add(b); m.Add(late);
		// After 10 ms a and b are running, but late, which starts at 10000 ms, is not.
		m.Update(a.startT + 10);

		Assert.False(m.Cancel("late", 0));   // not started yet, so not active
		Assert.False(m.Cancel("nothing", 0));
		Assert.True(m.Cancel("zoom", 0));
		Assert.True(b.expired);
		Assert.Equal(2, m.Count);

		m.Update(a.startT + 50);
		m.Update(a.startT + 500);
		m.Update(a.startT + 600);             // an expired object leaves on the next pass
		// b got only the 10 ms update before it was cancelled. a got updates at 10 and 50 ms, and
		// by 500 ms its 100 ms span is over, so it ends there instead of updating.
		Assert.Equal(1, bUpdates);
		Assert.Equal(2, aUpdates);
		Assert.Equal(1, ends);                // only a ended; b was cancelled
		Assert.Equal(1, m.Count);             // late is still waiting
	}

	[Fact]
	public void Animation_ClearEmptiesManager()
	{
		var m = StoppedManager();
		int calls = 0;
		for (int i = 0; i < 3; i++)
			m.Add(Anim(new[] { "c" + i }, new double[] { 0 }, new double[] { 100 }, new double[] { 0 }, new double[] { 1 },
				o => calls++, o => calls++));
		Assert.Equal(3, m.Count);
		m.Clear();
		Assert.Equal(0, m.Count);
		// double.MaxValue lies past every object's end, so any object left behind would call back;
		// after Clear, nothing may.
		m.Update(double.MaxValue);
		Assert.Equal(0, calls);
	}

	[Fact]
	public void Animation_AddCancelAndClearFromAnotherThreadDuringUpdates()
	{
		var m = StoppedManager();
		Exception error = null;
		bool done = false;
		// The loop thread calls Update(0) without pause while this thread adds, cancels and, every
		// fifth round, clears. An exception on the loop thread is kept in error, which ends the
		// rounds early and fails the test.
		var loop = new Thread(() => { try { while (!done) m.Update(0); } catch (Exception e) { error = e; } });
		loop.Start();
		for (int i = 0; i < 200000 && error == null; i++)
		{
			m.Add(Anim(new[] { "c" }, new double[] { 0 }, new double[] { 100 }, new double[] { 0 }, new double[] { 1 }, null, null));
			m.Cancel("c", 0);
			if (i % 5 == 0) m.Clear();
		}
		done = true;
		loop.Join();
		Assert.Null(error);
	}

	[Fact]
	public void Animation_RunningManagerDrivesObjectToEndInRealTime()
	{
		var m = new AnimationManager();
		try
		{
			// Its loop thread doesn't keep the program alive.
			Assert.True(((Thread)typeof(AnimationManager).GetField("mainT", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m)).IsBackground);
			int ends = 0;
			double[] endValues = null;
			var done = new ManualResetEvent(false);
			// The object spans 200 ms in all (y starts at 100 ms and runs for 100 ms), so the 5 s
			// waits leave a wide margin. The 100 ms sleep then lets further passes run, to show
			// that the end callback is not repeated.
			var ao = Anim(new[] { "x", "y" }, new double[] { 0, 100 }, new double[] { 200, 100 },
				new double[] { 0, 5 }, new double[] { 10, -5 }, null,
				o => { Interlocked.Increment(ref ends); endValues = (double[])o.values.Clone(); done.Set(); });
			m.Add(ao);
			Assert.True(done.WaitOne(5000), "end callback not called");
			Assert.True(SpinWait.SpinUntil(() => m.Count == 0, 5000), "expired object not removed");
			Thread.Sleep(100);
			Assert.Equal(1, ends);
			Assert.Equal(new double[] { 10, -5 }, endValues);
		}
		finally { m.Stop(); }
	}

	// ---------- Curves ----------

	static Curve Make(params float[] xyv)
	{
		var c = new Curve();
		// The arguments are read as (x, y, value) triples, one valued vertex each, so their count
		// must be a multiple of 3.
		for (int i = 0; i < xyv.Length; i += 3)
			c.Add(xyv[i], xyv[i + 1], xyv[i + 2]);
		return c;
	}

	// Out along y=50 from x=0 to 100 (values 0..50), then straight back to x=0 (values 51..100).
	static Curve Cusp()
	{
		var c = new Curve();
		for (int i = 0; i <= 100; i++)
			c.Add(i <= 50 ? 2 * i : 200 - 2 * i, 50, i);
		return c;
	}

	[Fact]
	public void Point_ArcLengthAndValueParametrisation()
	{
		var c = Make(0, 0, 0);
		c.Add(30, 40);                        // plain vertex: values interpolate by arc length across it
		c.Add(30, 100, 11);
		// The length is 50 for (0,0)–(30,40) plus 60 for (30,40)–(30,100).
		Assert.Equal(110, c.Length(), 4);
		var p = new CPoint(c);
		// Arc 80 is 30 past the end of the 50-long first segment, so the index is 1 + 30/60 = 1.5
		// at (30, 70). The value is 11 · 80/110 = 8, because values go by arc length.
		p.ArcLength = 80;
		Assert.Equal(1.5f, p.Index, 4);
		Assert.Equal(30, p.X, 4);
		Assert.Equal(70, p.Y, 4);
		Assert.Equal(8, p.Value, 4);
		p.Value = 2.5f;                       // arc 25 on the first segment
		Assert.Equal(0.5f, p.Index, 4);
		Assert.Equal(15, p.X, 4);
		Assert.Equal(20, p.Y, 4);
		Assert.Equal(25, p.ArcLength, 4);
		p.Value = 99;                         // clamped to the last value
		Assert.Equal(2, p.Index, 4);
		c.Insert(1, 15, 20);                  // a plain vertex halfway along the first segment
		// The inserted vertex lies on the segment, so arc lengths don't change: (15,20) is 25 from
		// (0,0).
		Assert.Equal(new float[] { 0, 1, 2, 3 }, new[] { 0, 1, 2, 3 }.Select(i => c.VertexAt(i).Index));
		Assert.Equal(new float[] { 0, 25, 50, 110 }, new[] { 0, 1, 2, 3 }.Select(i => c.VertexAt(i).arcLength));
	}

	[Fact]
	public void GetClosestPoint_ProjectsOntoNearestSegmentAndClampsAtEnds()
	{
		// This is the polyline (0,0)–(10,0)–(10,10) with values 0, 1 and 2. (3,−4) drops onto x =
		// 3 of the first segment, index 0.3, and (14,6) drops onto y = 6 of the second, index 1.6.
		// Points past either end clamp to index 2 or 0, and a one-vertex curve has no segment, so
		// it gives null.
		var c = Make(0, 0, 0, 10, 0, 1, 10, 10, 2);
		Assert.Equal(0.3f, c.GetClosestPoint(3, -4).Index, 4);
		Assert.Equal(1.6f, c.GetClosestPoint(14, 6).Index, 4);
		Assert.Equal(2f, c.GetClosestPoint(12, 30).Index, 4);
		Assert.Equal(0f, c.GetClosestPoint(-5, -1).Index, 4);
		Assert.Null(Make(1, 1, 0).GetClosestPoint(0, 0));
	}

	[Fact]
	public void GetClosest3DPoint_RangeOverloadFindsPointOnInteriorSegmentAndReturnsOwnPoint()
	{
		// Regression: zigzag x = 0..60, y = 0,10,0,..., values 0..6; search between index 0.5 and 5.5.
		var c = new Curve();
		for (int i = 0; i < 7; i++)
			c.Add(10 * i, i % 2 == 0 ? 0 : 10, i);
		var start = new CPoint(c) { Index = 0.5f };
		var end = new CPoint(c) { Index = 5.5f };
		var onCurve = new CPoint(c) { Index = 2.5f };
		Assert.Equal(25, onCurve.X, 4);
		Assert.Equal(5, onCurve.Y, 4);

		float d = -1;
		// The third coordinate passed is the arc length at the given index, which selects where
		// along the curve to look; the distance found comes back in d.
		Func<float, float, float, CPoint> query = (x, y, index) =>
			c.GetClosest3DPoint(x, y, new CPoint(c) { Index = index }.ArcLength, start, end, 1, out d);
		CPoint p = query(25, 5, 2.5f);
		Assert.Equal(2.5f, p.Index, 3);
		Assert.Equal(0, d, 3);

		// Each answer must be a fresh Point, not a scratch point or the caller's start/end.
		CPoint peak = query(30, 15, 3);      // above vertex 3, found as a segment end
		Assert.Equal(3f, peak.Index, 3);
		// (30,15) is 5 above vertex 3 at (30,10), so d is 5.
		Assert.Equal(5, d, 3);
		CPoint before = query(0, 0, 0);      // before the range: clamped to start
		Assert.Equal(0.5f, before.Index, 3);
		CPoint after = query(60, 0, 6);      // after the range: clamped to end
		Assert.Equal(5.5f, after.Index, 3);
		// Moving start and end after the queries must not move any returned point, which shows
		// that none of them is start, end or a shared object.
		start.Index = 1; end.Index = 5;
		Assert.Equal(2.5f, p.Index, 3);
		Assert.Equal(3f, peak.Index, 3);
		Assert.Equal(0.5f, before.Index, 3);
		Assert.Equal(5.5f, after.Index, 3);
	}

	[Fact]
	public void Closest3DPoint_ArcLengthPicksBranchOfCusp()
	{
		var c = Cusp();
		var tree = new SphereTree(c);
		// (30, 50) lies on both branches: arc 30 on the way out (index 15), arc 170 on the way back (index 85).
		Assert.Equal(15f, c.GetClosest3DPoint(30, 50, 30, 1).Index, 3);
		Assert.Equal(85f, c.GetClosest3DPoint(30, 50, 170, 1).Index, 3);
		Assert.Equal(15f, tree.closestPointTo(30, 50, 30).Index, 3);
		Assert.Equal(85f, tree.closestPointTo(30, 50, 170).Index, 3);
		// (41,55) with arc 41 lies 5 above the outward branch at x = 41, that is index 20.5.
		Assert.Equal(20.5f, tree.closestPointTo(41, 55, 41).Index, 3);
		// Only spheres near each other merge, so each root bounds one stretch of the curve.
		var roots = (System.Collections.IList)typeof(SphereTree).GetField("nodes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tree);
		// Each root's radius is read by reflection from the private nodes list and from the node's
		// radius property, and it must stay within 0..60.
		foreach (object root in roots)
			Assert.InRange((float)root.GetType().GetProperty("radius").GetValue(root), 0, 60);
	}

	[Fact]
	public void SubCurves_CopyThePartBetweenTwoValues()
	{
		var c = Make(0, 0, 0, 10, 0, 1, 20, 0, 2, 30, 0, 3, 40, 0, 4);
		// The source runs from x = 0 to 40 with values 0..4. The part between values 1.5 and 3.5
		// gets new end vertices at x = 15 and 35 around the interior vertices at 20 and 30, and it
		// is 20 long.
		var s = new Curve(c, 1.5f, 3.5f);
		Assert.Equal(new float[] { 15, 20, 30, 35 }, Xs(s));
		Assert.Equal(20, s.Length(), 4);
		Assert.Equal(3.5f, s.ValuedVertexAt(s.ValuedVerticesCount() - 1).Value);
		var mid = new CPoint(s) { Value = 2.5f };
		Assert.Equal(25, mid.X, 4);

		// subCurve takes Points instead of values: index 0.5 to 2.25 gives x from 5 to 22.5, and
		// the last vertex carries the interpolated value 2.25.
		var sub = c.subCurve(new CPoint(c) { Index = 0.5f }, new CPoint(c) { Index = 2.25f });
		Assert.Equal(new float[] { 5, 10, 20, 22.5f }, Xs(sub));
		Assert.Equal(2.25f, sub.VertexAt(3).Value, 4);
	}

	static float[] Xs(Curve c)
	{
		var xs = new float[c.VerticesCount()];
		for (int i = 0; i < xs.Length; i++) xs[i] = c.VertexAt(i).X;
		return xs;
	}

	static float[] Ys(Curve c)
	{
		var ys = new float[c.VerticesCount()];
		for (int i = 0; i < ys.Length; i++) ys[i] = c.VertexAt(i).Y;
		return ys;
	}

	[Fact]
	public void GetSmoothedCurve_FlattensNoiseAndKeepsEndsAndValues()
	{
		var noisy = new Curve();
		// Vertices are placed every 5 along x with y alternating ±4 and both ends at y 0, and each
		// vertex is valued 0..20.
		for (int i = 0; i <= 20; i++)
			noisy.Add(5 * i, i == 0 || i == 20 ? 0 : (i % 2 == 0 ? 4 : -4), i);
		// After smoothing, the vertex count, ends and values must be kept, interior |y| must be at
		// most 1, and the length must shrink by over 10%.
		var s = Curve.GetSmoothedCurve(noisy, 1);
		Assert.Equal(21, s.VerticesCount());
		Assert.Equal(0, s.VertexAt(0).X); Assert.Equal(0, s.VertexAt(0).Y);
		Assert.Equal(100, s.VertexAt(20).X); Assert.Equal(0, s.VertexAt(20).Y);
		for (int i = 1; i < 20; i++)
		{
			Assert.InRange(Math.Abs(s.VertexAt(i).Y), 0, 1);
			Assert.Equal(i, s.VertexAt(i).Value);
		}
		Assert.True(s.Length() < noisy.Length() * 0.9f);
		// Plain interior vertices stay plain.
		var plain = new Curve();
		plain.Add(0, 0, 0);
		for (int i = 1; i < 20; i++)
			plain.Add(5 * i, i % 2 == 0 ? 4 : -4);
		plain.Add(100, 0, 20);
		Curve ps = Curve.GetSmoothedCurve(plain, 1);
		// Only the two end vertices have values and the zigzag is symmetric, so value 10 should
		// fall near index 10.
		Assert.Equal(2, ps.ValuedVerticesCount());
		Assert.Equal(10, new CPoint(ps) { Value = 10 }.Index, 1);
	}

	[Fact]
	public void CurveArithmetic_OffsetsScalesAndTranslates()
	{
		var a = Make(0, 0, 0, 10, 0, 1, 20, 0, 2);
		var b = Make(0, 0, 0, 0, 40, 2);      // at value v, b is at (0, 20 v)
		// Addition pairs points by value. At value 1, a is at (10,0) and b is at (0,20), which
		// gives (10,20).
		Assert.Equal(new float[] { 0, 20, 40 }, Ys(a + b));
		Assert.Equal(new float[] { 0, -20, -40 }, Ys(a - b));
		// Multiplying scales the coordinates (x 10 becomes 30) but keeps the values.
		Assert.Equal(new float[] { 0, 30, 60 }, Xs(a * 3));
		var t = a + new PointF(5, 7);
		Assert.Equal(new float[] { 5, 15, 25 }, Xs(t));
		Assert.Equal(new float[] { 7, 7, 7 }, Ys(t));
		Assert.Equal(new float[] { 0, 10, 20 }, Xs(a + b));
		Assert.Equal(1, (a * 3).VertexAt(1).Value);
	}

	[Fact]
	public void CurveRenderer_PaintDrawsCurveAndCursor()
	{
		// This is the horizontal line y = 60 from x 10 to 110 with values 0 to 10, so value 2 lies
		// at x = 10 + 2/10 · 100 = 30.
		var c = Make(10, 60, 0, 110, 60, 10);
		c.spline();
		using (var bmp = new Bitmap(120, 120))
		{
			using (var g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				CurveRenderer.Paint(g, c, Color.Blue, Color.Black, 8, 1f, 2f);   // cursor at x = 30
			}
			// Comparing ARGB ints avoids Color equality, which also compares names, so a named
			// White would never equal a pixel read back.
			Func<int, int, bool> white = (x, y) => bmp.GetPixel(x, y).ToArgb() == Color.White.ToArgb();
			Assert.False(white(60, 60));       // on the curve
			Assert.True(white(60, 20));        // far from it (libgdiplus cannot widen paths, so the outline is not checked)
			Assert.True(white(60, 100));
			var cur = bmp.GetPixel(30, 66);    // the cursor tick, below the curve
			Assert.True(cur.R > 150 && cur.G < 100 && cur.B < 100, cur.ToString());
			// (80,67) is just below the line and away from the cursor, so no tick may be drawn
			// there.
			Assert.True(white(80, 67));
		}
	}

	// ---------- curve draggers ----------

	// Straight path x = 2 * frame, y = 50, frames 0..50: the value under the pointer is x / 2.
	static Curve Line()
	{
		var c = new Curve();
		for (int i = 0; i <= 50; i++)
			c.Add(2 * i, 50, i);
		return c;
	}

	static ICurveDragger NewDragger(string name, Curve c)
	{
		// Draggers are created by type name from the Curves.Dragging namespace of the Curves
		// assembly, so each one needs a public parameterless constructor.
		var d = (ICurveDragger)Activator.CreateInstance(typeof(Curve).Assembly.GetType("Curves.Dragging." + name));
		d.Curve = c;
		return d;
	}

	[Theory]
	[InlineData("ClosestPointDragger")]
	[InlineData("Closest3DPointDragger")]
	[InlineData("AverageTangentDragger")]
	[InlineData("ContinuousMouseDistanceDragger")]
	[InlineData("Cusp3DDragger")]
	[InlineData("OrthoZoomDragger")]
	public void Dragger_FollowsPointerForwardAndBack(string name)
	{
		// Moving forward to x = 80, the value should reach about 40 and never fall by more than
		// 1e-3. Moving back to x = 40, it should reach about 20 and never rise; the range 19..21.5
		// allows some lag behind the pointer.
		var d = NewDragger(name, Line());
		d.beginDrag(0, 50);
		Assert.Equal(0, d.CurrentPoint.Value, 3);
		float prev = 0;
		for (int x = 1; x <= 80; x++)
		{
			d.drag(x, 50);
			Assert.True(d.CurrentPoint.Value >= prev - 1e-3f, name + " went back at x=" + x);
			prev = d.CurrentPoint.Value;
		}
		Assert.InRange(prev, 39, 41);
		for (int x = 79; x >= 40; x--)
		{
			d.drag(x, 50);
			Assert.True(d.CurrentPoint.Value <= prev + 1e-3f, name + " went forward at x=" + x);
			prev = d.CurrentPoint.Value;
		}
		Assert.InRange(prev, 19, 21.5f);
	}

	[Fact]
	public void Cusp3DDragger_KeepsGoingPastCuspInsteadOfJumpingBack()
	{
		var c = Cusp();
		var d = NewDragger("Cusp3DDragger", c);
		// Going out to x = 100, the tip of the cusp, reaches a value of about 50.
		d.beginDrag(0, 50);
		float prev = 0;
		for (int x = 1; x <= 100; x++) { d.drag(x, 50); prev = d.CurrentPoint.Value; }
		Assert.InRange(prev, 49, 51);
		// Back along the same line: the frames continue to rise on the return branch.
		for (int x = 99; x >= 30; x--)
		{
			d.drag(x, 50);
			Assert.True(d.CurrentPoint.Value >= prev - 1e-3f, "went back at x=" + x);
			prev = d.CurrentPoint.Value;
		}
		// x = 30 on the return branch is value 85, since 200 − 2 · 85 = 30; the range 83..86
		// allows some lag.
		Assert.InRange(prev, 83, 86);
		Assert.Equal(15f, c.GetClosestPoint(30, 50).Value, 3);   // a plain closest-point snap would jump back
	}
}
