// Stand-in for the CompactSerialization library (not served by any registry): a small compact binary serializer with only the members this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CompactSerialization.IO;

namespace CompactSerialization
{
	/// <summary>Writes/reads its own state. On read the object is made WITHOUT a constructor call.</summary>
	public interface ICompactSerializable
	{
		void Serialize(CompactBinaryWriter writer);
		void Deserialize(CompactBinaryReader reader);
	}

	/// <summary>Registry of compact types. Each registered type gets a short handle, assigned in
	/// registration order from HandleBase; a reader must register the same types in the same order.</summary>
	public static class CompactFormatterServices
	{
		const short HandleBase = 100;
		static readonly object sync = new object();
		static readonly Dictionary<Type, short> handles = new Dictionary<Type, short>();
		static readonly List<Type> types = new List<Type>();

		/// <summary>Registers an ICompactSerializable type or a one-dimensional array type (whose
		/// elements are then written one by one with WriteObject). Registering a type again keeps
		/// its handle. Any other registered type is accepted but still written with BinaryFormatter.</summary>
		public static void RegisterCompactType(Type type)
		{
			if (type == null) throw new ArgumentNullException("type");
			lock (sync) {
				if (handles.ContainsKey(type)) return;
				if (types.Count >= short.MaxValue - HandleBase) throw new InvalidOperationException("Too many compact types registered.");
				handles.Add(type, (short)(HandleBase + types.Count));
				types.Add(type);
			}
		}

		internal static bool TryGetHandle(Type type, out short handle)
		{
			lock (sync) return handles.TryGetValue(type, out handle);
		}

		internal static Type GetType(short handle)
		{
			lock (sync) {
				int i = handle - HandleBase;
				if (i < 0 || i >= types.Count)
					throw new SerializationException("Unknown compact type handle " + handle + " in stream; register the same types, in the same order, as the writer did.");
				return types[i];
			}
		}
	}
}

namespace CompactSerialization.Formatters
{
	public static class CompactBinaryFormatter
	{
		public static byte[] ToByteArray(object graph)
		{
			using (MemoryStream ms = new MemoryStream()) {
				CompactBinaryWriter w = new CompactBinaryWriter(ms);
				w.WriteObject(graph);
				w.Flush();
				return ms.ToArray();
			}
		}

		public static object FromByteArray(byte[] buffer)
		{
			if (buffer == null) throw new ArgumentNullException("buffer");
			using (MemoryStream ms = new MemoryStream(buffer, false))
				return new CompactBinaryReader(ms).ReadObject();
		}
	}
}

namespace CompactSerialization.IO
{
	// The values are the tag bytes in the stream, kept as files were written with them.
	internal enum Tag : byte
	{
		Null = 0, IntArray = 10, Compact = 14, CompactArray = 15, Binary = 16
	}

	/// <summary>Writes primitives and object graphs (trees; identity and cycles are not kept).</summary>
	public class CompactBinaryWriter
	{
		const int Chunk = 1 << 16;
		readonly BinaryWriter w;

		public CompactBinaryWriter(Stream stream) { w = new BinaryWriter(stream); }
		internal void Flush() { w.Flush(); }

		public void Write(bool v) { w.Write(v); }
		public void Write(byte v) { w.Write(v); }
		public void Write(int v) { w.Write(v); }
		public void Write(float v) { w.Write(v); }
		public void Write(double v) { w.Write(v); }
		/// <summary>Writes a string; null is allowed.</summary>
		public void Write(string v) { w.Write(v != null); if (v != null) w.Write(v); }

		/// <summary>Writes a type tag then the value: null, int arrays (raw), registered
		/// ICompactSerializable objects (handle + Serialize), registered array types (handle, length,
		/// each element via WriteObject), and any other [Serializable] value via BinaryFormatter. An
		/// ICompactSerializable whose exact type is not registered throws SerializationException
		/// ("type X is not registered with CompactFormatterServices").</summary>
		public void WriteObject(object graph)
		{
			if (graph == null) { Mark(Tag.Null); return; }
			Type t = graph.GetType();
			short h;
			if (t == typeof(int[])) { Mark(Tag.IntArray); Raw((Array)graph, 4); return; }
			if (t.IsArray && t.GetArrayRank() == 1 && CompactFormatterServices.TryGetHandle(t, out h)) {
				Array a = (Array)graph;
				Mark(Tag.CompactArray); w.Write(h); w.Write(a.Length);
				foreach (object e in a) WriteObject(e);
				return;
			}
			ICompactSerializable c = graph as ICompactSerializable;
			if (c != null) {
				if (!CompactFormatterServices.TryGetHandle(t, out h))
					throw new SerializationException("type " + t.FullName + " is not registered with CompactFormatterServices");
				Mark(Tag.Compact); w.Write(h);
				c.Serialize(this);
				return;
			}
			using (MemoryStream ms = new MemoryStream()) {
				new BinaryFormatter().Serialize(ms, graph);
				Mark(Tag.Binary); w.Write((int)ms.Length); w.Write(ms.GetBuffer(), 0, (int)ms.Length);
			}
		}

		void Mark(Tag t) { w.Write((byte)t); }

		// Length, then the raw (native, little-endian on x86/x64) bytes, in chunks.
		void Raw(Array a, int size)
		{
			int n = a.Length;
			w.Write(n);
			byte[] buf = new byte[Math.Min(Chunk, n * size)];
			for (int off = 0, total = n * size; off < total; off += buf.Length) {
				int len = Math.Min(buf.Length, total - off);
				Buffer.BlockCopy(a, off, buf, 0, len);
				w.Write(buf, 0, len);
			}
		}
	}

	/// <summary>Reads what CompactBinaryWriter wrote.</summary>
	public class CompactBinaryReader
	{
		const int Chunk = 1 << 16;
		readonly BinaryReader r;

		public CompactBinaryReader(Stream stream) { r = new BinaryReader(stream); }

		public bool ReadBoolean() { return r.ReadBoolean(); }
		public byte ReadByte() { return r.ReadByte(); }
		public int ReadInt32() { return r.ReadInt32(); }
		public float ReadSingle() { return r.ReadSingle(); }
		public double ReadDouble() { return r.ReadDouble(); }
		public string ReadString() { return r.ReadBoolean() ? r.ReadString() : null; }

		/// <summary>Reads one value written by WriteObject. Compact objects are created without a
		/// constructor (FormatterServices.GetUninitializedObject), then Deserialize is called.</summary>
		public object ReadObject()
		{
			Tag tag = (Tag)r.ReadByte();
			switch (tag) {
				case Tag.Null: return null;
				case Tag.IntArray: { int[] a = new int[r.ReadInt32()]; Raw(a, 4); return a; }
				case Tag.CompactArray: {
					Type t = CompactFormatterServices.GetType(r.ReadInt16());
					Array a = Array.CreateInstance(t.GetElementType(), r.ReadInt32());
					for (int i = 0; i < a.Length; i++) a.SetValue(ReadObject(), i);
					return a;
				}
				case Tag.Compact: {
					Type t = CompactFormatterServices.GetType(r.ReadInt16());
					if (!typeof(ICompactSerializable).IsAssignableFrom(t))
						throw new SerializationException("type " + t.FullName + " under this handle is not ICompactSerializable; registration order differs from the writer's.");
					ICompactSerializable c = (ICompactSerializable)FormatterServices.GetUninitializedObject(t);
					c.Deserialize(this);
					return c;
				}
				case Tag.Binary:
					using (MemoryStream ms = new MemoryStream(Exact(r.ReadInt32()), false))
						return new BinaryFormatter().Deserialize(ms);
				default: throw new SerializationException("Unknown type tag " + (byte)tag + " in compact stream.");
			}
		}

		byte[] Exact(int n)
		{
			byte[] b = r.ReadBytes(n);
			if (b.Length != n) throw new EndOfStreamException("Compact stream ended early.");
			return b;
		}

		void Raw(Array a, int size)
		{
			int total = a.Length * size;
			byte[] buf = new byte[Math.Min(Chunk, total)];
			for (int off = 0; off < total; off += buf.Length) {
				int len = Math.Min(buf.Length, total - off);
				for (int got = 0, k; got < len; got += k)
					if ((k = r.Read(buf, got, len - got)) <= 0) throw new EndOfStreamException("Compact stream ended early.");
				Buffer.BlockCopy(buf, 0, a, off, len);
			}
		}
	}
}
