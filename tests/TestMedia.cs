/*
 * Builds the synthetic media and the test harness: MovingSquare draws a reproducible clip,
 * SquareAt gives where the tests aim their input, and WriteAvi packs frames into a RIFF AVI file
 * in a per-run temporary folder. OnUI runs each test body, one at a time, on a single background
 * STA thread that owns every window. WaitFor pumps that thread's messages while it polls, and Get
 * and Call reach private and static members by reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

// Clips, AVI files and the one UI thread that the tests share.
static class TestMedia
{
	/// <summary>
	/// Frame width and height, the square's side and its movement per frame, all in pixels.
	/// </summary>
	public const int W = 160, H = 120, Side = 40, Speed = 4;

	/// <summary>
	/// A textured square moving Speed px a frame to the right over a still textured background.
	/// </summary>
	public static Bitmap[] MovingSquare(int frames)
	{
		// A fixed seed makes every call draw the same pixels, so the shared clip and fresh calls
		// agree.
		Random rnd = new Random(7);
		// The background is 20×15 grey cells of 8 px, and the square is 8×8 cells of 5 px, each
		// cell either 0 or 255.
		int[,] bg = new int[W / 8, H / 8], sq = new int[Side / 5, Side / 5];
		for (int x = 0; x < W / 8; x++) for (int y = 0; y < H / 8; y++) bg[x, y] = rnd.Next(256);
		for (int x = 0; x < Side / 5; x++) for (int y = 0; y < Side / 5; y++) sq[x, y] = rnd.Next(2) * 255;
		Bitmap[] clip = new Bitmap[frames];
		for (int f = 0; f < frames; f++)
		{
			clip[f] = new Bitmap(W, H, PixelFormat.Format24bppRgb);
			Point p = SquareAt(f);
			for (int x = 0; x < W; x++)
				for (int y = 0; y < H; y++)
				{
					bool inside = x >= p.X && x < p.X + Side && y >= p.Y && y < p.Y + Side;
					// For example, pixel (25, 47) in frame 0, with the corner at (10, 40), reads
					// square cell (15/5, 7/5) = (3, 1).
					int v = inside ? sq[(x - p.X) / 5, (y - p.Y) / 5] : bg[x / 8, y / 8];
					clip[f].SetPixel(x, y, inside ? Color.FromArgb(v, 255 - v, 60) : Color.FromArgb(v, v, v));
				}
		}
		return clip;
	}

	public static Point SquareAt(int frame)
	{
		// x = 10 + 4·frame, so in frame 11 the square spans x 54 to 94 and stays inside W = 160.
		return new Point(10 + Speed * frame, 40);
	}

	/// <summary>
	/// Writes an AVI with an idx1 index: bottom-up 24-bit DIB frames, or Motion-JPEG.
	/// </summary>
	public static string WriteAvi(string name, Bitmap[] frames, bool mjpeg)
	{
		string path = Path.Combine(Dir, name);
		List<byte[]> chunks = new List<byte[]>();
		foreach (Bitmap b in frames)
		{
			MemoryStream ms = new MemoryStream();
			if (mjpeg)
				b.Save(ms, ImageFormat.Jpeg);
			else
				for (int y = b.Height - 1; y >= 0; y--)
					for (int x = 0; x < b.Width; x++)
					{
						Color c = b.GetPixel(x, y);
						ms.WriteByte(c.B); ms.WriteByte(c.G); ms.WriteByte(c.R);
					}
			chunks.Add(ms.ToArray());
		}
		int w = frames[0].Width, h = frames[0].Height;
		string codec = mjpeg ? "MJPG" : "\0\0\0\0";
		MemoryStream movi = new MemoryStream(), idx = new MemoryStream();
		BinaryWriter mw = new BinaryWriter(movi), iw = new BinaryWriter(idx);
		mw.Write(Encoding.ASCII.GetBytes("movi"));
		foreach (byte[] c in chunks)
		{
			// Each idx1 entry holds the chunk id, the keyframe flag 0x10, the chunk's offset from
			// the "movi" tag at position 0, and its size.
			iw.Write(Encoding.ASCII.GetBytes("00dc")); iw.Write(0x10); iw.Write((int)movi.Position); iw.Write(c.Length);
			mw.Write(Encoding.ASCII.GetBytes("00dc")); mw.Write(c.Length); mw.Write(c);
			// RIFF chunks are padded to an even length, and the pad byte is not counted in the
			// size.
			if (c.Length % 2 == 1) mw.Write((byte)0);
		}
		MemoryStream hdrl = new MemoryStream();
		BinaryWriter hw = new BinaryWriter(hdrl);
		hw.Write(Encoding.ASCII.GetBytes("hdrlavih")); hw.Write(56);
		// The main header is 10 ints plus 16 reserved bytes = 56: 100000 µs a frame (10 fps), flag
		// 0x10 for an index, the frame count and one stream.
		hw.Write(100000); hw.Write(0); hw.Write(0); hw.Write(0x10); hw.Write(frames.Length); hw.Write(0); hw.Write(1); hw.Write(0);
		hw.Write(w); hw.Write(h); hw.Write(new byte[16]);
		// strl, the strh header with its 56-byte body, and the strf header with its 40-byte body:
		// 4 + 8 + 56 + 8 + 40 = 116.
		hw.Write(Encoding.ASCII.GetBytes("LIST")); hw.Write(4 + 8 + 56 + 8 + 40);
		hw.Write(Encoding.ASCII.GetBytes("strlstrh")); hw.Write(56);
		hw.Write(Encoding.ASCII.GetBytes("vids")); hw.Write(Encoding.ASCII.GetBytes(codec)); hw.Write(new byte[12]);
		// A scale of 1 and a rate of 10 give the same 10 fps as the main header; a quality of −1
		// asks for the default.
		hw.Write(1); hw.Write(10); hw.Write(0); hw.Write(frames.Length); hw.Write(0); hw.Write(-1); hw.Write(0); hw.Write(new byte[8]);
		hw.Write(Encoding.ASCII.GetBytes("strf")); hw.Write(40);
		// A 40-byte BITMAPINFOHEADER; a positive height means bottom-up rows, and zero compression
		// is plain RGB.
		hw.Write(40); hw.Write(w); hw.Write(h); hw.Write((short)1); hw.Write((short)24);
		hw.Write(Encoding.ASCII.GetBytes(mjpeg ? "MJPG" : "\0\0\0\0")); hw.Write(w * h * 3); hw.Write(new byte[16]);
		using (BinaryWriter fw = new BinaryWriter(File.Create(path)))
		{
			// The RIFF size counts "AVI " and every following list and chunk, including their
			// 8-byte headers.
			fw.Write(Encoding.ASCII.GetBytes("RIFF")); fw.Write((int)(4 + 8 + hdrl.Length + 8 + movi.Length + 8 + idx.Length));
			fw.Write(Encoding.ASCII.GetBytes("AVI LIST")); fw.Write((int)hdrl.Length); fw.Write(hdrl.ToArray());
			fw.Write(Encoding.ASCII.GetBytes("LIST")); fw.Write((int)movi.Length); fw.Write(movi.ToArray());
			fw.Write(Encoding.ASCII.GetBytes("idx1")); fw.Write((int)idx.Length); fw.Write(idx.ToArray());
		}
		File.Delete(path + ".motion");
		return path;
	}

	/// <summary>
	/// A fresh folder for the files of one test run.
	/// </summary>
	public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dmPlayerTests-" + Guid.NewGuid().ToString("N"))).FullName;

	public static bool WaitFor(Func<bool> done, int ms = 20000)
	{
		// Polls about every 10 ms and pumps messages with DoEvents, because the work being waited
		// for runs on this same thread; the last check lets success exactly at the deadline count.
		DateTime end = DateTime.Now.AddMilliseconds(ms);
		while (!done() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		return done();
	}

	static BlockingCollection<Action> queue;

	/// <summary>
	/// Runs the action on the one thread that owns every window of the tests, started in the
	/// folder of the program's pictures as the program is.
	/// </summary>
	public static void OnUI(Action action)
	{
		// The first caller sets the working directory and starts the consumer; STA is required for
		// Windows Forms and drag-and-drop.
		lock (typeof(TestMedia))
			if (queue == null)
			{
				Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
				queue = new BlockingCollection<Action>();
				Thread t = new Thread(() => { foreach (Action a in queue.GetConsumingEnumerable()) a(); });
				t.IsBackground = true;
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
			}
		Exception error = null;
		ManualResetEvent done = new ManualResetEvent(false);
		// The exception is caught so that done is always set; it is thrown again on the calling
		// thread, with the original kept as the inner exception.
		queue.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
		done.WaitOne();
		if (error != null)
			throw new Exception(error.Message, error);
	}

	public static object Get(object o, string field)
	{
		// A Type argument means a static field, read with a null instance; GetField does not find
		// private fields of base classes, and an unknown name ends in a NullReferenceException.
		Type t = o as Type ?? o.GetType();
		return t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o is Type ? null : o);
	}

	public static object Call(object o, string method, params object[] args)
	{
		// Looks only for instance methods on the runtime type; an exception from the invoked
		// method arrives wrapped in a TargetInvocationException.
		return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
	}
}
