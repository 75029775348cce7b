// Stand-in for Unity's UnityEngine.Mesh, MeshFilter, Renderer, MeshRenderer and LODGroup (engine not rebuilt): mesh data kept, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	// Arrays held here are never changed in place (copied on set and get), so a shallow copy of a Mesh is safe.
	public partial class Mesh : Object
	{
		internal Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals;
		Vector2[] m_UV, m_UV2;
		Color[] m_Colors;
		Color32[] m_Colors32;
		internal int[][] m_Indices = { new int[0] };
		internal MeshTopology[] m_Topology = { MeshTopology.Triangles };
		Bounds m_Bounds;
		internal Bounds? m_VertexBounds;
		Rendering.IndexFormat m_IndexFormat;

		public Mesh() { }

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

		bool CheckChannel(Array a, string channel)
		{
			if (a == null || a.Length == 0 || a.Length == m_Vertices.Length) return true;
			Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
			return false;
		}

		public int vertexCount => m_Vertices.Length;

		public Vector3[] vertices
		{
			get => Copy(m_Vertices);
			set
			{
				value = value ?? new Vector3[0];
				if (m_IndexFormat == Rendering.IndexFormat.UInt16 && value.Length > 65535)
				{
					Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65535 vertices.");
					return;
				}
				foreach (int[] ix in m_Indices)
					foreach (int i in ix)
						if (i >= value.Length)
						{
							Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
							return;
						}
				m_Vertices = Copy(value);
				m_VertexBounds = null;
			}
		}
		public Vector3[] normals { get => Copy(m_Normals); set { if (CheckChannel(value, "normals")) m_Normals = Copy(value); } }
		public Vector2[] uv { get => Copy(m_UV); set { if (CheckChannel(value, "uv")) m_UV = Copy(value); } }
		public Vector2[] uv2 { get => Copy(m_UV2); set { if (CheckChannel(value, "uv2")) m_UV2 = Copy(value); } }
		public Color32[] colors32
		{
			get
			{
				if (m_Colors32 != null || m_Colors == null) return Copy(m_Colors32);
				return Array.ConvertAll(m_Colors, c => (Color32)c);
			}
			set { if (CheckChannel(value, "colors32")) { m_Colors32 = Copy(value); m_Colors = null; } }
		}

		public Rendering.IndexFormat indexFormat
		{
			get => m_IndexFormat;
			set
			{
				if (value == Rendering.IndexFormat.UInt16 && m_Vertices.Length > 65535)
				{
					Debug.LogError("Mesh.indexFormat: the mesh has more than 65535 vertices, 16-bit indices cannot be used.");
					return;
				}
				m_IndexFormat = value;
			}
		}


		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				for (int s = 0; s < m_Indices.Length; s++)
					if (m_Topology[s] == MeshTopology.Triangles) all.AddRange(m_Indices[s]);
				return all.ToArray();
			}
			set
			{
				if (!CheckIndices(value, MeshTopology.Triangles)) return;
				m_Indices = new[] { Copy(value) };
				m_Topology = new[] { MeshTopology.Triangles };
				RecalculateBounds();
			}
		}

		bool CheckIndices(int[] indices, MeshTopology topology)
		{
			if (indices == null) { Debug.LogError("Failed setting triangles. The indices array is null."); return false; }
			int per = topology == MeshTopology.Triangles ? 3 : topology == MeshTopology.Quads ? 4 : topology == MeshTopology.Lines ? 2 : 1;
			if (indices.Length % per != 0)
			{
				Debug.LogError("Failed setting triangles. The number of supplied indices must be a multiple of " + per + ".");
				return false;
			}
			foreach (int i in indices)
				if (i < 0 || i >= m_Vertices.Length)
				{
					Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + m_Vertices.Length);
					return false;
				}
			return true;
		}

		bool CheckSubMesh(int submesh)
		{
			if (submesh >= 0 && submesh < m_Indices.Length) return true;
			Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
			return false;
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
		{
			if (!CheckSubMesh(submesh) || !CheckIndices(indices, topology)) return;
			m_Indices = (int[][])m_Indices.Clone();
			m_Topology = (MeshTopology[])m_Topology.Clone();
			m_Indices[submesh] = Copy(indices);
			m_Topology[submesh] = topology;
			if (calculateBounds) RecalculateBounds();
		}
		public MeshTopology GetTopology(int submesh) => submesh >= 0 && submesh < m_Topology.Length ? m_Topology[submesh] : throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");

		public void Clear() => Clear(true);
		/// <summary>
		/// keepVertexLayout is ignored here, so every channel is dropped either way; Unity with
		/// true keeps the vertex attribute layout.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = null; m_UV = null; m_UV2 = null; m_Colors = null; m_Colors32 = null;
			m_Indices = new[] { new int[0] };
			m_Topology = new[] { MeshTopology.Triangles };
			m_Bounds = default;
			m_VertexBounds = null;
		}

		internal Bounds VertexBounds()
		{
			if (m_VertexBounds == null)
			{
				if (m_Vertices.Length == 0) m_VertexBounds = new Bounds(Vector3.zero, Vector3.zero);
				else
				{
					Vector3 lo = m_Vertices[0], hi = lo;
					foreach (Vector3 v in m_Vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
					var b = new Bounds(); b.SetMinMax(lo, hi);
					m_VertexBounds = b;
				}
			}
			return m_VertexBounds.Value;
		}

		public void RecalculateBounds() => m_Bounds = VertexBounds();
	}

	public partial class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
	}

	public partial class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		Material[] m_Owned = new Material[0];

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set
			{
				var ms = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
				ms[0] = value;
				m_Materials = ms;
			}
		}
		public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }

		// As Unity: the first access copies the shared material for this renderer; later accesses return that copy.
		public Material material
		{
			get => m_Materials.Length > 0 ? Instance(0) : null;
			set => sharedMaterial = value;
		}

		Material Instance(int i)
		{
			Material m = m_Materials[i];
			if (m == null) return null;
			if (i < m_Owned.Length && ReferenceEquals(m_Owned[i], m)) return m;
			var copy = new Material(m);
			copy.name = m.name + " (Instance)";
			var ms = (Material[])m_Materials.Clone();
			ms[i] = copy;
			m_Materials = ms;
			var owned = new Material[ms.Length];
			Array.Copy(m_Owned, owned, Math.Min(m_Owned.Length, owned.Length));
			owned[i] = copy;
			m_Owned = owned;
			return copy;
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class LODGroup : Component { }
}
