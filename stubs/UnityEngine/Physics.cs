// Stand-in for Unity's UnityEngine.Physics, Collider, MeshCollider and LayerMask (engine not rebuilt): ray casts against mesh collider triangles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;

		internal virtual bool HitTest(Ray ray, float maxDistance, out RaycastHit hit) { hit = default; return false; }
	}

	public partial class MeshCollider : Collider
	{
		Mesh m_Mesh;

		// As Unity on AddComponent: start with the sibling MeshFilter's mesh.
		public MeshCollider()
		{
			var f = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
			if (f != null) m_Mesh = f.sharedMesh;
		}

		public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

		// Möller–Trumbore on both faces. The ray is taken into the mesh's local space; since the world direction is
		// unit length, the local ray parameter equals the world distance.
		internal override bool HitTest(Ray ray, float maxDistance, out RaycastHit hit)
		{
			// Both faces of each triangle count as hits in this stub, whereas Unity's raycasts
			// skip the back faces of mesh colliders by default, since Physics.queriesHitBackfaces
			// starts false.
			hit = default;
			Mesh mesh = m_Mesh;
			if (mesh == null || mesh.m_Vertices.Length == 0) return false;
			Matrix4x4 l2w = transform.localToWorldMatrix;
			if (l2w.determinant == 0f) return false;
			Matrix4x4 w2l = l2w.inverse;
			Vector3 o = w2l.MultiplyPoint3x4(ray.origin), d = w2l.MultiplyVector(ray.direction);
			if (!mesh.VertexBounds().IntersectRay(new Ray(o, d))) return false;
			Vector3[] v = mesh.m_Vertices;
			float best = maxDistance;
			int bestFace = -1, face = 0;
			for (int s = 0; s < mesh.m_Indices.Length; s++)
			{
				if (mesh.m_Topology[s] != MeshTopology.Triangles) continue;
				int[] ix = mesh.m_Indices[s];
				for (int t = 0; t + 2 < ix.Length; t += 3, face++)
				{
					Vector3 v0 = v[ix[t]], e1 = v[ix[t + 1]] - v0, e2 = v[ix[t + 2]] - v0;
					Vector3 p = Vector3.Cross(d, e2);
					float det = Vector3.Dot(e1, p);
					if (det == 0f) continue;
					float inv = 1f / det;
					Vector3 sv = o - v0;
					float u = Vector3.Dot(sv, p) * inv;
					if (u < 0f || u > 1f) continue;
					Vector3 q = Vector3.Cross(sv, e1);
					float w = Vector3.Dot(d, q) * inv;
					if (w < 0f || u + w > 1f) continue;
					float dist = Vector3.Dot(e2, q) * inv;
					if (dist < 0f || dist > best || (dist == best && bestFace >= 0)) continue;
					best = dist; bestFace = face;
				}
			}
			if (bestFace < 0) return false;
			int[] tri = TriangleAt(mesh, bestFace);
			Vector3 a = l2w.MultiplyPoint3x4(v[tri[0]]), b = l2w.MultiplyPoint3x4(v[tri[1]]), c = l2w.MultiplyPoint3x4(v[tri[2]]);
			Vector3 n = Vector3.Cross(b - a, c - a).normalized;
			if (Vector3.Dot(n, ray.direction) > 0f) n = -n;
			hit.m_Point = ray.GetPoint(best);
			hit.m_Normal = n;
			hit.m_Distance = best;
			return true;
		}

		static int[] TriangleAt(Mesh mesh, int face)
		{
			for (int s = 0; s < mesh.m_Indices.Length; s++)
			{
				if (mesh.m_Topology[s] != MeshTopology.Triangles) continue;
				int[] ix = mesh.m_Indices[s];
				if (face * 3 < ix.Length) return new[] { ix[face * 3], ix[face * 3 + 1], ix[face * 3 + 2] };
				face -= ix.Length / 3;
			}
			return null;
		}
	}

	public static partial class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			return direction.sqrMagnitude > 0f && Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			bool any = false;
			foreach (Collider c in Colliders(layerMask))
				if (c.HitTest(ray, maxDistance, out RaycastHit h) && (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
			return any;
		}

		// One hit per collider, in no particular order (as Unity).
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask))
				if (c.HitTest(ray, maxDistance, out RaycastHit h)) hits.Add(h);
			return hits.ToArray();
		}

		static IEnumerable<Collider> Colliders(int layerMask)
		{
			// Only MeshCollider components are gathered, so in this stub rays never hit box,
			// sphere, capsule or other collider types, all of which Unity's raycasts test.
			foreach (MeshCollider c in Object.FindObjectsOfType<MeshCollider>())
				if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
		}
	}

	public partial struct LayerMask
	{
		static readonly string[] s_Names = new string[32];
		static LayerMask()
		{
			// Only these built-in layer names are known until Register adds more, whereas Unity
			// reads every layer name from the project's settings.
			s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
		}

		// Host API: names a layer (the player registers the project's own layers, e.g. "VRUI").
		public static void Register(int layer, string name)
		{
			if (layer < 0 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer));
			s_Names[layer] = name;
		}

		public static int NameToLayer(string layerName)
		{
			if (!string.IsNullOrEmpty(layerName))
				for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
			return -1;
		}
		public static int GetMask(params string[] layerNames)
		{
			if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
			int mask = 0;
			foreach (string n in layerNames) { int l = NameToLayer(n); if (l != -1) mask |= 1 << l; }
			return mask;
		}
	}
}
