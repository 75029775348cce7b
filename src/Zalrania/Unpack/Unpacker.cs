/*
 * Collects what model generation reports. Each mesh group gets a collider and is listed with its
 * renderer and shared material. The edges object and the model bounds, scale and offset are kept,
 * and progress is forwarded to onProgress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Zalrania.Unpack.Generation;

namespace Zalrania.Unpack
{
	public class Unpacker
	{
		public class MetadataEvent : UnityEvent<byte[]> { }

		/// <summary>
		/// Static initializers run on first use of Unpacker; a shader missing from the build leaves
		/// its field null.
		/// </summary>
		public static Shader shaderDiffuse = Shader.Find("Zalrania/Diffuse");
		public static Shader shaderCutOut = Shader.Find("Zalrania/CutOut");
		public static Shader shaderTransparent = Shader.Find("Zalrania/Transparent");
		public static Shader shaderDistortedDiffuse = Shader.Find("Zalrania/Distorted/Diffuse");
		public static Shader shaderDistortedCutOut = Shader.Find("Zalrania/Distorted/CutOut");
		public static Shader shaderDistortedTransparent = Shader.Find("Zalrania/Distorted/Transparent");
		public static Shader shaderColorDiffuse = Shader.Find("Zalrania/Color/Diffuse");
		public static Shader shaderColorTransparent = Shader.Find("Zalrania/Color/Transparent");
		public static Shader shaderEdges = Shader.Find("Zalrania/Edges");

		public UnityEvent OnEnter = new UnityEvent();
		public UnityEvent OnExit = new UnityEvent();
		public MetadataEvent OnMetadata = new MetadataEvent();
		public ProgressEvent onProgress = new ProgressEvent();

		/// <summary>
		/// renderers and materials grow together, so index i of each belongs to the same group.
		/// </summary>
		public List<MeshRenderer> renderers = new List<MeshRenderer>();
		public List<Material> materials = new List<Material>();
		public GameObject edges;
		public Bounds bounds;
		public float scale = 1f;
		public Vector3 offset;

		public void OnGroup(GameObject group)
		{
			// Expects a MeshFilter and a MeshRenderer on the group. Calling this twice for one
			// group adds a second collider and duplicate list entries.
			group.AddComponent<MeshCollider>().sharedMesh = group.GetComponent<MeshFilter>().sharedMesh;

			MeshRenderer renderer = group.GetComponent<MeshRenderer>();
			int transparentLayer = LayerMask.NameToLayer("ModelTransparent");
			// NameToLayer gives -1 when the layer isn't defined, and the group then keeps its own
			// layer.
			if (renderer.sharedMaterial.name == "alpha" && transparentLayer >= 0)
			{
				group.layer = transparentLayer;
			}
			renderers.Add(renderer);
			materials.Add(renderer.sharedMaterial);
		}

		public void OnEdges(GameObject edges)
		{
			this.edges = edges;
		}

		public void OnProgress(float progress)
		{
			onProgress.Invoke(progress);
		}

		public void OnBounds(Bounds bounds, float scale, Vector3 offset)
		{
			Debug.Log("Unpacker >> OnBounds >> " + bounds);
			this.bounds = bounds;
			this.scale = scale;
			this.offset = offset;
		}
	}
}
