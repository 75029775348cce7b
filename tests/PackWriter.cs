using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zalrania.Tests
{
	// Writes packs in the layout read by KubParser.cs (kub.bin), TexParser.cs (etc1.bin) and Generator.ParseEdges (edges.bin).
	// Vectors are float[3] in kub units; colours byte[4] RGBA.
	public static class PackWriter
	{
		public class Model
		{
			public float[][] vertices;
			public float[][] normals;	// one entry: the same normal for every vertex
			public float[][] uvs;		// null: none; else { u, v, uv2 }
			public byte[][] colors;		// null: none; one entry: the same colour for every vertex
			public int[] triangles;		// clockwise seen from the front
		}

		public class Node
		{
			public int model;
			public float[] x = { 1, 0, 0 }, y = { 0, 1, 0 }, z = { 0, 0, 1 }, t = { 0, 0, 0 };
		}

		public class Group
		{
			public uint firstNode, nodeCount = 1, material;
			public bool billboard;
		}

		public class Material
		{
			public byte shader;			// KubShaderEnum
			public int texture = -1;
			public byte[] color = { 255, 255, 255, 255 };
		}

		public class Kub
		{
			public ushort headerSize = 11; public uint firmware = 30; public byte version = 3;	// the header checks
			public string textureName = "etc1.bin";
			public float unitsPerMetre = 1f;
			public List<Model> models = new List<Model>();
			public List<Node> nodes = new List<Node>();
			public List<Group> groups = new List<Group>();
			public List<Material> materials = new List<Material>();
			public int opaqueColorMaterial = -1, alphaColorMaterial = -1;
		}

		public static byte[] WriteKub(Kub kub)
		{
			// Vectors and colours are each stored once in a shared table; models and nodes refer
			// to them by index.
			var vectors = new List<float[]>(); var vectorIndex = new Dictionary<string, int>();
			var colors = new List<byte[]>(); var colorIndex = new Dictionary<string, int>();
			Func<float[], int> V = v => Index(vectors, vectorIndex, v);
			Func<byte[], int> C = c => Index(colors, colorIndex, c);
			foreach (Model m in kub.models)
			{
				// Every table is filled before anything is written, because the index width
				// depends on the final counts.
				foreach (float[] v in m.vertices.Concat(m.normals).Concat(m.uvs ?? new float[0][])) V(v);
				Array.ForEach(m.colors ?? new byte[0][], c => C(c));
			}
			foreach (Node n in kub.nodes)
			{
				V(n.x); V(n.y); V(n.z); V(n.t);
			}
			// Index width in bytes: up to 256 entries take 1, up to 65536 take 2; 300 vectors take
			// 2.
			byte vEnc = Encoding(vectors.Count), cEnc = Encoding(colors.Count);

			var ms = new MemoryStream(); var w = new BinaryWriter(ms);
			w.Write(kub.headerSize); w.Write(kub.firmware); w.Write(kub.version);
			w.Write((ushort)0); // no meta
			w.Write((uint)kub.textureName.Length); w.Write(kub.textureName.ToCharArray());
			w.Write((uint)kub.groups.Count); w.Write((byte)1);
			kub.groups.ForEach(g => w.Write(1f));
			// Identity 3x3 matrix.
			foreach (float f in new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 }) w.Write(f);
			w.Write(kub.unitsPerMetre);
			w.Write(new byte[3]);
			w.Write(vEnc); w.Write(cEnc); w.Write((byte)0); w.Write((byte)0); w.Write(1u);
			w.Write((uint)vectors.Count); w.Write((uint)colors.Count); w.Write((uint)kub.models.Count); w.Write((uint)kub.nodes.Count);
			w.Write((uint)kub.materials.Count);
			foreach (Material m in kub.materials)
			{
				w.Write(m.shader); w.Write(m.texture); w.Write(m.color);
			}
			w.Write(kub.opaqueColorMaterial); w.Write(kub.alphaColorMaterial);
			foreach (float[] v in vectors) foreach (float f in v) w.Write(BitConverter.SingleToInt32Bits(f) & ~1);
			colors.ForEach(c => w.Write(c));

			foreach (Model m in kub.models)
			{
				int count = m.vertices.Length;
				bool oneColor = m.colors != null && m.colors.Length == 1, oneNormal = m.normals.Length == 1;
				// Flags: 1 has colours, 2 has uvs, 8 one colour for all vertices, 16 one normal
				// for all vertices.
				w.Write((byte)((m.colors != null ? 1 : 0) | (m.uvs != null ? 2 : 0) | (oneColor ? 8 : 0) | (oneNormal ? 16 : 0)));
				// The vertex count is a ushort, so a model holds at most 65535 vertices.
				w.Write((byte)0); w.Write((ushort)count); // no sameModel
				foreach (float[] v in m.vertices.Concat(m.normals).Concat(m.uvs ?? new float[0][])) WriteIndex(w, V(v), vEnc);
				Array.ForEach(m.colors ?? new byte[0][], c => WriteIndex(w, C(c), cEnc));
				w.Write(0u); w.Write(0u); w.Write((uint)(m.triangles.Length / 3));
				// Triangle indices take 1 byte for up to 256 vertices, 2 bytes above that.
				foreach (int i in m.triangles) WriteIndex(w, i, (byte)(count <= 256 ? 1 : 2));
			}
			foreach (Node n in kub.nodes)
			{
				w.Write((uint)n.model);
				foreach (float[] v in new[] { n.x, n.y, n.z, n.t }) WriteIndex(w, V(v), vEnc);
			}
			foreach (Group g in kub.groups)
			{
				w.Write(g.firstNode); w.Write(g.nodeCount); w.Write(g.material); w.Write(g.billboard);
			}
			return ms.ToArray();
		}

		// Node-transformed point in kub units.
		public static float[] Transform(Node n, float[] p)
		{
			// The x, y and z columns rotate and scale the point; t then moves it.
			return Enumerable.Range(0, 3).Select(i => n.x[i] * p[0] + n.y[i] * p[1] + n.z[i] * p[2] + n.t[i]).ToArray();
		}

		// Center of the box of all node-transformed vertices, in kub units (the parser's offset / scale).
		public static float[] Center(Kub kub)
		{
			var points = kub.nodes.SelectMany(n => kub.models[n.model].vertices.Select(v => Transform(n, v))).ToList();
			// Mid-point of each axis' range, e.g. x from -10 to 10 gives 0.
			return Enumerable.Range(0, 3).Select(i => (points.Min(p => p[i]) + points.Max(p => p[i])) / 2f).ToArray();
		}

		// Line end points in kub units (pairs), stored relative to the model's center.
		public static byte[] WriteEdges(Kub kub, IEnumerable<float[]> points)
		{
			float[] c = Center(kub);
			var ms = new MemoryStream(); var w = new BinaryWriter(ms);
			foreach (float[] p in points) for (int i = 0; i < 3; i++) w.Write(p[i] - c[i]);
			return ms.ToArray();
		}

		// One ETC1 block of a single colour (individual mode, table 0, all pixels +2).
		public static byte[] Etc1Block(byte r, byte g, byte b)
		{
			// q is a 4-bit base colour; q * 17 puts it in both nibbles, so both sub-blocks get it.
			// The +2 offset is taken off first: 200 gives 198 / 17, which rounds to 12, stored as
			// 204 and shown as 206.
			Func<byte, int> q = v => Math.Min(15, (int)Math.Round(Math.Max(0, v - 2) / 17.0));
			return new byte[] { (byte)(q(r) * 17), (byte)(q(g) * 17), (byte)(q(b) * 17), 0, 0, 0, 0, 0 };
		}

		// Square ETC1 texture of size pixels; colorAt(blockX, blockY) gives each 4x4 block's RGB.
		public static byte[] Etc1Image(int size, Func<int, int, byte[]> colorAt)
		{
			var data = new List<byte>();
			// Blocks go row by row; a size that is not a multiple of 4 drops the leftover pixels.
			for (int by = 0; by < size / 4; by++)
				for (int bx = 0; bx < size / 4; bx++)
				{
					byte[] c = colorAt(bx, by);
					data.AddRange(Etc1Block(c[0], c[1], c[2]));
				}
			return data.ToArray();
		}

		// etc1.bin of textures (pixelSize, isAlpha, ETC1 data).
		public static byte[] WriteEtc1(params (int size, bool alpha, byte[] data)[] textures)
		{
			var ms = new MemoryStream(); var w = new BinaryWriter(ms);
			// All texture entries come before all the data, in the same order.
			w.Write((short)1); w.Write((uint)textures.Length);
			foreach (var t in textures)
			{
				w.Write((uint)t.data.Length); w.Write(t.alpha); w.Write(t.size);
			}
			foreach (var t in textures) w.Write(t.data);
			return ms.ToArray();
		}

		// A pack folder: kub.bin, etc1.bin (no texture unless given), metadata.json, version.json, and edges.bin when given.
		public static void WritePack(string dir, Kub kub, byte[] etc1 = null, byte[] edges = null, string metadata = "{}", string version = "3.0.0")
		{
			Directory.CreateDirectory(dir);
			File.WriteAllBytes(Path.Combine(dir, "kub.bin"), WriteKub(kub));
			File.WriteAllBytes(Path.Combine(dir, "etc1.bin"), etc1 ?? WriteEtc1());
			File.WriteAllText(Path.Combine(dir, "metadata.json"), metadata);
			File.WriteAllText(Path.Combine(dir, "version.json"), "{\"version\":\"" + version + "\"}");
			if (edges != null) File.WriteAllBytes(Path.Combine(dir, "edges.bin"), edges);
		}

		private static int Index<T>(List<T[]> list, Dictionary<string, int> index, T[] value)
		{
			// Keyed by content, so equal arrays share one index even when they are different
			// objects.
			string key = string.Join(";", value);
			if (!index.TryGetValue(key, out int i))
			{
				index[key] = i = list.Count;
				list.Add(value);
			}
			return i;
		}

		private static byte Encoding(int count)
		{
			return (byte)(count <= 0x100 ? 1 : count <= 0x10000 ? 2 : count <= 0x1000000 ? 3 : 4);
		}

		private static void WriteIndex(BinaryWriter w, int index, byte encoding)
		{
			// Little-endian: lowest byte first.
			for (int i = 0; i < encoding; i++) w.Write((byte)(index >> (8 * i)));
		}
	}
}
