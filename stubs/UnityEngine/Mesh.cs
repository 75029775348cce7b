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
		Vector4[] m_Tangents;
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
		public bool isReadable => true;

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
		public Vector4[] tangents { get => Copy(m_Tangents); set { if (CheckChannel(value, "tangents")) m_Tangents = Copy(value); } }
		public Vector2[] uv { get => Copy(m_UV); set { if (CheckChannel(value, "uv")) m_UV = Copy(value); } }
		public Vector2[] uv2 { get => Copy(m_UV2); set { if (CheckChannel(value, "uv2")) m_UV2 = Copy(value); } }
		public Color[] colors
		{
			get
			{
				if (m_Colors != null || m_Colors32 == null) return Copy(m_Colors);
				return Array.ConvertAll(m_Colors32, c => (Color)c);
			}
			set { if (CheckChannel(value, "colors")) { m_Colors = Copy(value); m_Colors32 = null; } }
		}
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

		public int subMeshCount
		{
			get => m_Indices.Length;
			set
			{
				if (value < 0) { Debug.LogError("Mesh.subMeshCount can't be negative."); return; }
				int old = m_Indices.Length;
				Array.Resize(ref m_Indices, value);
				Array.Resize(ref m_Topology, value);
				for (int i = old; i < value; i++) m_Indices[i] = new int[0];
			}
		}

		public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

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

		public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true);
		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
		{
			if (!CheckSubMesh(submesh) || !CheckIndices(indices, topology)) return;
			m_Indices = (int[][])m_Indices.Clone();
			m_Topology = (MeshTopology[])m_Topology.Clone();
			m_Indices[submesh] = Copy(indices);
			m_Topology[submesh] = topology;
			if (calculateBounds) RecalculateBounds();
		}
		public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh, true);
		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds);
		public int[] GetIndices(int submesh) => submesh >= 0 && submesh < m_Indices.Length ? Copy(m_Indices[submesh]) : throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
		public MeshTopology GetTopology(int submesh) => submesh >= 0 && submesh < m_Topology.Length ? m_Topology[submesh] : throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
		public int[] GetTriangles(int submesh) => GetTopology(submesh) == MeshTopology.Triangles ? Copy(m_Indices[submesh]) : new int[0];

		public void Clear() => Clear(true);
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = null; m_Tangents = null; m_UV = null; m_UV2 = null; m_Colors = null; m_Colors32 = null;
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

		// Area-weighted vertex normals from the triangle sub-meshes (vertices are not merged, as in Unity).
		public void RecalculateNormals()
		{
			var n = new Vector3[m_Vertices.Length];
			for (int s = 0; s < m_Indices.Length; s++)
			{
				if (m_Topology[s] != MeshTopology.Triangles) continue;
				int[] ix = m_Indices[s];
				for (int t = 0; t + 2 < ix.Length; t += 3)
				{
					Vector3 a = m_Vertices[ix[t]];
					Vector3 face = Vector3.Cross(m_Vertices[ix[t + 1]] - a, m_Vertices[ix[t + 2]] - a);
					n[ix[t]] += face; n[ix[t + 1]] += face; n[ix[t + 2]] += face;
				}
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}

		public void MarkDynamic() { }
		public void UploadMeshData(bool markNoLongerReadable) { }

		internal Mesh Duplicate()
		{
			var m = (Mesh)Instantiate(this);
			m.name = name + " Instance";
			return m;
		}
	}

	public partial class MeshFilter : Component
	{
		Mesh m_Mesh, m_Owned;
		public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null) m_Mesh = m_Owned = new Mesh();
				else if (!ReferenceEquals(m_Mesh, m_Owned)) m_Mesh = m_Owned = m_Mesh.Duplicate();
				return m_Mesh;
			}
			set => m_Mesh = value;
		}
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
		public Material[] materials
		{
			get { for (int i = 0; i < m_Materials.Length; i++) Instance(i); return sharedMaterials; }
			set => sharedMaterials = value;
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

		public Bounds bounds
		{
			get
			{
				var f = GetComponent<MeshFilter>();
				Mesh m = f != null ? f.sharedMesh : null;
				if (m == null) return new Bounds(transform.position, Vector3.zero);
				return TransformBounds(m.bounds, transform.localToWorldMatrix);
			}
		}

		internal static Bounds TransformBounds(Bounds b, Matrix4x4 m)
		{
			Vector3 e = b.extents;
			var ext = new Vector3(
				Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
				Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
				Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
			return new Bounds(m.MultiplyPoint3x4(b.center), ext * 2f);
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class LODGroup : Component { }
}
