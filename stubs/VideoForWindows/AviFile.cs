// Stand-in for Windows' Video for Windows AVI decoding (not available under Mono): a small managed reader of uncompressed and Motion-JPEG AVI files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace VideoForWindows
{
	public class AviException : Exception
	{
		public AviException(string message) : base(message)
		{
		}
	}

	public class AviFile : IDisposable
	{
		private FileStream fs;
		private BinaryReader br;
		private readonly object sync = new object();
		private readonly List<long> offs = new List<long>();
		private readonly List<int> lens = new List<int>();
		private int videoStream = -1;
		private int bitCount;
		private uint compression;
		private bool hasFormat;
		private bool topDown;
		private bool mjpeg;
		private byte[] palette; // RGBQUADs (B, G, R, 0)
		private int width;
		private int height;
		private double frameRate;

		public int Width
		{
			get { return width; }
		}

		public int Height
		{
			get { return height; }
		}

		public int FrameCount
		{
			get { return offs.Count; }
		}

		public double FrameRate
		{
			get { return frameRate; }
		}

		public AviFile(string path)
		{
			if (!File.Exists(path))
				throw new AviException("File not found: " + path);
			fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			br = new BinaryReader(fs);
			try
			{
				Open(path);
			}
			catch (EndOfStreamException)
			{
				Dispose();
				throw new AviException("Truncated AVI file: " + path);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		private string Four()
		{
			return Encoding.ASCII.GetString(br.ReadBytes(4));
		}

		private void Open(string path)
		{
			long len = fs.Length;
			if (len < 12 || Four() != "RIFF" || br.ReadUInt32() < 4 || Four() != "AVI ")
				throw new AviException("Not an AVI file: " + path);
			uint usPerFrame = 0;
			long idxPos = -1;
			long idxLen = 0;
			long pos = 12;
			List<long[]> movis = new List<long[]>(); // { position of 'movi' fourcc, end }
			// flat walk over the chunks of the 'AVI ' RIFF and of any following 'AVIX' RIFFs
			while (pos + 8 <= len)
			{
				fs.Position = pos;
				string id = Four();
				long size = br.ReadUInt32();
				long data = pos + 8;
				if (id == "RIFF")
				{
					pos += 12;
					continue;
				}
				if (id == "LIST" && size >= 4)
				{
					string type = Four();
					if (type == "hdrl")
						ParseHdrl(data + 4, Math.Min(data + size, len), ref usPerFrame);
					else if (type == "movi")
						movis.Add(new long[] { data, size <= 4 ? len : Math.Min(data + size, len) });
				}
				else if (id == "idx1" && idxPos < 0)
				{
					idxPos = data;
					idxLen = size;
				}
				pos = data + size + (size & 1);
			}
			if (videoStream < 0)
				throw new AviException("No video stream");
			if (!hasFormat)
				throw new AviException("No video format (strf) for the video stream");
			if (width <= 0 || height <= 0)
				throw new AviException("Invalid video size " + width + "x" + height);
			if (frameRate <= 0)
				frameRate = usPerFrame > 0 ? 1e6 / usPerFrame : 25;

			string cc = compression < 6
				? new string[] { "RGB", "RLE8", "RLE4", "BITFIELDS", "JPEG", "PNG" }[compression]
				: compression < 0x10000 ? "#" + compression : Encoding.ASCII.GetString(BitConverter.GetBytes(compression));
			string u = cc.ToUpperInvariant();
			mjpeg = u == "MJPG" || u == "AVRN" || u == "JPEG" || u == "DMB1" || compression == 4;
			// Only uncompressed DIBs of 8, 16, 24 or 32 bits and the Motion-JPEG variants get past
			// this point. RLE8, RLE4, bit-field and any other codec throw AviException here,
			// whereas Video for Windows hands such streams to its built-in or installed
			// decompressors.
			if (!mjpeg)
			{
				if (compression != 0 && u != "DIB ")
					throw new AviException("Unsupported video codec '" + cc + "'");
				if (bitCount != 8 && bitCount != 16 && bitCount != 24 && bitCount != 32)
					throw new AviException("Unsupported video codec 'DIB " + bitCount + "-bit'");
			}
			if (movis.Count == 0)
				throw new AviException("No movi list");
			if (idxPos >= 0 && movis.Count == 1)
				ReadIdx1(idxPos, Math.Min(idxLen, len - idxPos), movis[0][0]);
			if (offs.Count == 0)
				foreach (long[] m in movis)
					Walk(m[0] + 4, m[1]);
			// clamp chunks cut off by a truncated file
			for (int i = 0; i < offs.Count; i++)
				lens[i] = (int)Math.Max(0, Math.Min(lens[i], len - offs[i]));
		}

		private void ParseHdrl(long p, long end, ref uint usPerFrame)
		{
			int streamNo = 0;
			while (p + 8 <= end)
			{
				fs.Position = p;
				string id = Four();
				long size = br.ReadUInt32();
				if (id == "avih" && size >= 4)
					usPerFrame = br.ReadUInt32();
				else if (id == "LIST" && Four() == "strl")
				{
					if (videoStream < 0)
						ParseStrl(p + 12, Math.Min(p + 8 + size, end), streamNo);
					streamNo++;
				}
				p += 8 + size + (size & 1);
			}
		}

		private void ParseStrl(long p, long end, int n)
		{
			while (p + 8 <= end)
			{
				fs.Position = p;
				string id = Four();
				long size = br.ReadUInt32();
				if (id == "strh")
				{
					if (Four() != "vids")
						return;
					videoStream = n;
					fs.Position = p + 8 + 20;
					uint scale = br.ReadUInt32();
					uint rate = br.ReadUInt32();
					if (scale > 0 && rate > 0)
						frameRate = (double)rate / scale;
				}
				else if (id == "strf" && videoStream == n && size >= 20)
				{
					int biSize = br.ReadInt32();
					width = br.ReadInt32();
					int h = br.ReadInt32();
					topDown = h < 0;
					height = Math.Abs(h);
					br.ReadInt16();
					bitCount = br.ReadInt16();
					compression = br.ReadUInt32();
					hasFormat = true;
					if (bitCount <= 8 && size >= 36 && biSize >= 36)
					{
						fs.Position = p + 8 + 32;
						int used = br.ReadInt32();
						int count = used > 0 && used <= 256 ? used : 1 << bitCount;
						fs.Position = p + 8 + biSize;
						palette = br.ReadBytes((int)Math.Min(count * 4, Math.Max(0, size - biSize)));
					}
				}
				p += 8 + size + (size & 1);
			}
		}

		private bool IsVideo(string id)
		{
			return id.Length == 4 && id.Substring(0, 2) == videoStream.ToString("00")
				&& (id.EndsWith("dc") || id.EndsWith("db"));
		}

		private string IdAt(long p)
		{
			if (p < 0 || p + 4 > fs.Length)
				return "";
			fs.Position = p;
			return Four();
		}

		private void ReadIdx1(long p, long len, long movi)
		{
			fs.Position = p;
			byte[] b = br.ReadBytes((int)(len / 16 * 16));
			long bas = -1; // offsets are relative to the 'movi' fourcc, or absolute file positions
			for (int i = 0; i + 16 <= b.Length; i += 16)
			{
				string id = Encoding.ASCII.GetString(b, i, 4);
				if (!IsVideo(id))
					continue;
				long off = BitConverter.ToUInt32(b, i + 8);
				if (bas < 0)
					bas = IdAt(movi + off) != id && IdAt(off) == id ? 0 : movi;
				offs.Add(bas + off + 8);
				lens.Add(BitConverter.ToInt32(b, i + 12));
			}
		}

		private void Walk(long p, long end)
		{
			while (p + 8 <= end)
			{
				fs.Position = p;
				string id = Four();
				long size = br.ReadUInt32();
				if (id == "LIST")
					Walk(p + 12, Math.Min(p + 8 + size, end)); // 'rec ' lists
				else if (IsVideo(id))
				{
					offs.Add(p + 8);
					lens.Add((int)Math.Min(size, end - p - 8));
				}
				p += 8 + size + (size & 1);
			}
		}

		public Bitmap GetFrame(int index)
		{
			if (index < 0 || index >= FrameCount)
				return null;
			// empty chunk = repeat previous frame
			while (index > 0 && lens[index] == 0)
				index--;
			byte[] d;
			lock (sync)
			{
				if (fs == null)
					throw new ObjectDisposedException("AviFile");
				fs.Position = offs[index];
				d = br.ReadBytes(lens[index]);
			}
			if (d.Length == 0)
				return new Bitmap(width, height, PixelFormat.Format24bppRgb);
			return mjpeg ? DecodeJpeg(d) : DecodeDib(d);
		}

		private Bitmap DecodeDib(byte[] d)
		{
			int w = width;
			int h = height;
			int stride = (w * bitCount + 31) / 32 * 4;
			int need = (w * bitCount + 7) / 8;
			Bitmap bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb);
			BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			byte[] row = new byte[w * 3];
			for (int y = 0; y < h; y++)
			{
				int s = (topDown ? y : h - 1 - y) * stride;
				if (s + need > d.Length)
					Array.Clear(row, 0, row.Length); // missing data (truncated chunk): black row
				else if (bitCount == 24)
					Buffer.BlockCopy(d, s, row, 0, w * 3);
				else
				{
					for (int x = 0, o = 0; x < w; x++, o += 3)
					{
						if (bitCount == 32)
						{
							int q = s + x * 4;
							row[o] = d[q];
							row[o + 1] = d[q + 1];
							row[o + 2] = d[q + 2];
						}
						else if (bitCount == 16)
						{
							int v = d[s + x * 2] | d[s + x * 2 + 1] << 8; // RGB555
							for (int k = 0; k < 3; k++)
							{
								int c = v >> 5 * k & 31;
								row[o + k] = (byte)(c << 3 | c >> 2);
							}
						}
						else
						{
							int c = d[s + x];
							if (palette != null && c * 4 + 2 < palette.Length)
							{
								row[o] = palette[c * 4];
								row[o + 1] = palette[c * 4 + 1];
								row[o + 2] = palette[c * 4 + 2];
							}
							else
								row[o] = row[o + 1] = row[o + 2] = (byte)c;
						}
					}
				}
				Marshal.Copy(row, 0, new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), w * 3);
			}
			bmp.UnlockBits(bd);
			return bmp;
		}

		private Bitmap DecodeJpeg(byte[] d)
		{
			Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			try
			{
				if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
					throw new ArgumentException();
				using (Bitmap src = new Bitmap(new MemoryStream(AddDefaultHuffman(d))))
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.InterpolationMode = InterpolationMode.NearestNeighbor;
					g.PixelOffsetMode = PixelOffsetMode.Half;
					g.DrawImage(src, new Rectangle(0, 0, width, height), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel);
				}
				return bmp;
			}
			catch (Exception)
			{
				bmp.Dispose();
				return null; // a frame that can't be decoded shows nothing
			}
		}

		// JPEG Annex K.3 standard Huffman tables as one DHT segment (DC0, DC1, AC0, AC1).
		private const string Dht = "FFC401A2" +
			"0000010501010101010100000000000000000102030405060708090A0B" +
			"0100030101010101010101010000000000000102030405060708090A0B" +
			"100002010303020403050504040000017D01020300041105122131410613516107227114328191A1082342B1C11552D1F02433627282090A161718191A25262728292A3435363738393A434445464748494A535455565758595A636465666768696A737475767778797A838485868788898A92939495969798999AA2A3A4A5A6A7A8A9AAB2B3B4B5B6B7B8B9BAC2C3C4C5C6C7C8C9CAD2D3D4D5D6D7D8D9DAE1E2E3E4E5E6E7E8E9EAF1F2F3F4F5F6F7F8F9FA" +
			"1100020102040403040705040400010277000102031104052131061241510761711322328108144291A1B1C109233352F0156272D10A162434E125F11718191A262728292A35363738393A434445464748494A535455565758595A636465666768696A737475767778797A82838485868788898A92939495969798999AA2A3A4A5A6A7A8A9AAB2B3B4B5B6B7B8B9BAC2C3C4C5C6C7C8C9CAD2D3D4D5D6D7D8D9DAE2E3E4E5E6E7E8E9EAF2F3F4F5F6F7F8F9FA";

		// Motion-JPEG frames often omit the Huffman tables: insert the standard ones before SOS
		// when no DHT precedes it.
		internal static byte[] AddDefaultHuffman(byte[] d)
		{
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
				return d;
			int i = 2;
			while (i + 4 <= d.Length && d[i] == 0xFF)
			{
				int m = d[i + 1];
				if (m == 0xFF)
				{
					i++;
					continue;
				}
				if (m == 0xC4)
					return d;
				if (m == 0xDA)
				{
					byte[] r = new byte[d.Length + Dht.Length / 2];
					Buffer.BlockCopy(d, 0, r, 0, i);
					for (int k = 0; k < Dht.Length / 2; k++)
						r[i + k] = Convert.ToByte(Dht.Substring(k * 2, 2), 16);
					Buffer.BlockCopy(d, i, r, i + Dht.Length / 2, d.Length - i);
					return r;
				}
				i += 2 + (d[i + 2] << 8 | d[i + 3]);
			}
			return d;
		}

		public void Dispose()
		{
			lock (sync)
			{
				if (fs != null)
					fs.Dispose();
				fs = null;
				br = null;
			}
		}
	}
}
