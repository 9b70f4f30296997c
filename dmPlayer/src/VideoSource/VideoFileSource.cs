using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using CompactSerialization;
using CompactSerialization.IO;
using VideoForWindows;
using VideoMotion;

namespace VideoSource
{
	/// <summary>
	/// An AVI file as a source of frames: it buffers the decoded frames on a background thread,
	/// plays them back at the file's frame rate, and hands fresh frames to motion processing.
	/// A motion file holds its source by the video's path.
	/// </summary>
	[Serializable]
	public class VideoFileSource : IVideoFrameProvider, ICompactSerializable
	{
		/// <summary>
		/// When set, a deserialized source opens this file instead of the path it was saved with.
		/// </summary>
		public static string overrideFilename = null;
		private static float playbackSpeed = 1.0f;
		private static int maxDownsampling = 20;

		public event CameraEventHandler NewFrame;
		public event EventHandler<BufferEventArgs> BufferUpdated;

		public IVideoMotionExtractor MotionExtractor;
		public bool OK;
		public string ErrorMessage;
		public int Width;
		public int Height;
		public int Length;

		private string source;
		private AviFile avi;
		private Bitmap[] buffer;
		private int currentFrame;
		private Thread bufferThread;
		private Thread playThread;
		private volatile bool stopBuffering;
		private volatile bool stopPlaying;
		private volatile bool finished;

		private void InitMembers()
		{
			buffer = new Bitmap[0];
		}

		public VideoFileSource()
		{
			InitMembers();
		}

		public static void setPlaybackSpeed(float speed)
		{
			playbackSpeed = speed;
		}

		public static void setMaxDownsampling(int frames)
		{
			maxDownsampling = frames;
		}

		/// <summary>
		/// Setting it opens that AVI file; OK tells whether it could be read, and ErrorMessage why
		/// not.
		/// </summary>
		public string VideoSource
		{
			get { return source; }
			set
			{
				Clean();
				source = value;
				try
				{
					avi = new AviFile(value);
				}
				catch (Exception e)
				{
					OK = false;
					ErrorMessage = e.Message;
					return;
				}
				Width = avi.Width;
				Height = avi.Height;
				Length = avi.FrameCount;
				buffer = new Bitmap[Length];
				currentFrame = 0;
				finished = false;
				OK = true;
				ErrorMessage = null;
			}
		}

		#region Frames

		public int GetFrameCount()
		{
			return Length;
		}

		/// <summary>
		/// A newly decoded bitmap that belongs to the caller, so processing never shares a bitmap
		/// with the screen.
		/// </summary>
		public Bitmap GetFrameBitmap(int frame)
		{
			AviFile file = avi;
			return file == null ? null : file.GetFrame(frame);
		}

		/// <summary>
		/// The buffered frame, decoded now when it is not buffered yet; null outside the video.
		/// </summary>
		public Bitmap quicklyGetFrame(int frame)
		{
			Bitmap[] frames = buffer;
			if (frame < 0 || frame >= frames.Length)
				return null;
			return frames[frame] ?? GetFrameBitmap(frame);
		}

		/// <summary>
		/// Frame i as a bitmap of the caller's own, for threads other than the screen's, which
		/// may be drawing the buffered one; null outside the video.
		/// </summary>
		public Bitmap GetBufferedBitmap(int frame)
		{
			return frame < 0 || frame >= buffer.Length ? null : GetFrameBitmap(frame);
		}

		public bool FramesLeftToBuffer()
		{
			foreach (Bitmap b in buffer)
				if (b == null)
					return true;
			return false;
		}

		#endregion

		#region Buffering

		/// <summary>
		/// Buffers the missing frames from the current one on, wrapping around to the start, until
		/// "finished" has been raised, once for the file. A frame that can't be decoded stays
		/// unbuffered.
		/// </summary>
		public void StartBuffering()
		{
			if (!OK || (bufferThread != null && bufferThread.IsAlive) || finished)
				return;
			stopBuffering = false;
			bufferThread = new Thread(bufferLoop);
			bufferThread.IsBackground = true;
			bufferThread.Name = "buffering";
			bufferThread.Start(currentFrame);
		}

		private void endBuffering()
		{
			stopBuffering = true;
			join(bufferThread);
		}

		// Waits for a thread to end, unless it is the calling thread itself.
		private static void join(Thread t)
		{
			if (t != null && t != Thread.CurrentThread)
				t.Join();
		}

		private void bufferLoop(object start)
		{
			Bitmap[] frames = buffer;
			for (int i = 0; i < frames.Length && !stopBuffering; i++)
			{
				int frame = ((int)start + i) % frames.Length;
				if (frames[frame] != null)
					continue;
				Bitmap bmp = GetFrameBitmap(frame);
				if (bmp == null)
					continue;
				frames[frame] = bmp;
				raiseBufferUpdated(new BufferEventArgs("updated", frame, bmp));
			}
			if (!stopBuffering)
			{
				finished = true;
				raiseBufferUpdated(new BufferEventArgs("finished", -1, null));
			}
		}

		private void raiseBufferUpdated(BufferEventArgs e)
		{
			EventHandler<BufferEventArgs> h = BufferUpdated;
			if (h != null)
				h(this, e);
		}

		#endregion

		#region Playback

		public bool Running
		{
			get { return playThread != null && playThread.IsAlive && !stopPlaying; }
		}

		public void Start()
		{
			Start(currentFrame);
		}

		/// <summary>
		/// Plays from the given frame up to the last one, from a thread of its own.
		/// </summary>
		public void Start(int frame)
		{
			if (!OK)
				return;
			Stop();
			stopPlaying = false;
			playThread = new Thread(playLoop);
			playThread.IsBackground = true;
			playThread.Name = "playback";
			playThread.Start(Math.Max(0, Math.Min(frame, Length - 1)));
		}

		public void Stop()
		{
			stopPlaying = true;
			join(playThread);
		}

		/// <summary>
		/// Keeps to the clock of the file's frame rate times the playback speed. When it falls
		/// behind, it skips at most maxDownsampling frames at once and then takes the clock from
		/// there.
		/// </summary>
		private void playLoop(object start)
		{
			int anchor = (int)start, frame = anchor;
			Stopwatch clock = Stopwatch.StartNew();
			showFrame(frame);
			while (!stopPlaying && frame < Length - 1)
			{
				Thread.Sleep(5);
				double interval = 1000.0 / (avi.FrameRate * playbackSpeed);
				int due = anchor + (int)(clock.Elapsed.TotalMilliseconds / interval);
				if (due <= frame)
					continue;
				int next = Math.Min(Math.Min(due, frame + Math.Max(1, maxDownsampling)), Length - 1);
				if (due > next)
				{
					anchor = next;
					clock.Reset();
					clock.Start();
				}
				frame = next;
				if (!stopPlaying)
					showFrame(frame);
			}
		}

		private void showFrame(int frame)
		{
			currentFrame = frame;
			CameraEventHandler h = NewFrame;
			if (h != null)
				h(this, new CameraEventArgs(quicklyGetFrame(frame), frame, Length));
		}

		/// <summary>
		/// Shows the given frame. keepBuffering true buffers on from there; false stops buffering.
		/// </summary>
		public void SeekFrame(int frame, bool keepBuffering)
		{
			if (!OK)
				return;
			endBuffering();
			showFrame(Math.Max(0, Math.Min(frame, Length - 1)));
			if (keepBuffering)
				StartBuffering();
		}

		public void SignalToStop()
		{
			stopPlaying = true;
			stopBuffering = true;
		}

		public void WaitForStop()
		{
			Stop();
			endBuffering();
		}

		/// <summary>
		/// Ends playback and buffering, frees the buffer and closes the file.
		/// </summary>
		public void Clean()
		{
			WaitForStop();
			buffer = new Bitmap[0];
			if (avi != null)
				avi.Dispose();
			avi = null;
			OK = false;
		}

		#endregion

		#region ICompactSerializable Members

		public void Serialize(CompactBinaryWriter writer)
		{
			writer.Write(source);
		}

		public void Deserialize(CompactBinaryReader reader)
		{
			InitMembers();
			string path = reader.ReadString();
			VideoSource = overrideFilename ?? path;
		}

		#endregion
	}
}
