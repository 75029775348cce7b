/*
 * Loads a model pack under a scene root and reports progress and completion. Engage clears the
 * root and makes a fresh Unpacker, subscribing to its progress, metadata and exit events. It then
 * gives the Unpacker to a new Feeder object, which builds the model. Metadata bytes are parsed
 * into modelData, which the tour reads. On exit the clay look is reapplied if it is on, progress
 * is forced to 1 and the completion event carries the unpacked bounds. SetClayMode swaps each
 * renderer's shared material between its original and one of two clay materials made on first use.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using Zalrania.Unpack;
using Zalrania.Unpack.Feed;
using Zalrania.Unpack.Generation;
using Zalrania.Utils.Tools;

namespace Zalrania.App
{
	public class UnpackerManager : MonoBehaviour
	{
		public class UnpackCompleteEvent : UnityEvent<Bounds> { }
		public class UnpackProgressEvent : UnityEvent<float> { }

		/// <summary>
		/// The flag is static, so the clay choice carries over to the next Engage. Explorer also
		/// reads it to pick its sky colours.
		/// </summary>
		public static bool isUsingClay = false;

		public Transform modelRoot;
		public bool useTextures = true;
		public float bespoke = -1f;
		public Color clayColor = new Color(0.87f, 0.85f, 0.82f, 1f);

		public UnpackCompleteEvent onUnpackComplete = new UnpackCompleteEvent();
		public UnpackProgressEvent onUnpackProgress = new UnpackProgressEvent();

		// metadata.json of the pack: scenes (points of view) and shadow settings, for the tour and the sun
		[HideInInspector]
		public Zalrania.Fetch.ModelData modelData;
		[HideInInspector]
		public string modelId;
		[HideInInspector]
		public Unpacker unpacker;

		private Material clayMaterial;
		private Material clayGlassMaterial;

		// packPath: a local pack folder, or an http(s)/file URL of one
		public void Engage(string packPath, string modelId)
		{
			Debug.Log("UnpackerManager >> Engage >> " + modelId + " >> " + packPath);

			if (modelRoot == null)
			{
				// A root is created when none was assigned, so a pack can be engaged without one.
				modelRoot = new GameObject("Model").transform;
			}
			for (int i = modelRoot.childCount - 1; i >= 0; i--)
			{
				Destroy(modelRoot.GetChild(i).gameObject);
			}

			this.modelId = modelId;
			// modelData is cleared first so that a pack without metadata doesn't keep the previous
			// model's tour scenes.
			modelData = null;
			unpacker = new Unpacker();
			unpacker.onProgress.AddListener(onUnpackProgress.Invoke);
			unpacker.OnMetadata.AddListener(HandleMetadata);
			unpacker.OnExit.AddListener(HandleExit);

			Feeder feeder = new GameObject("Feeder").AddComponent<Feeder>();
			feeder.Build(unpacker, packPath, modelRoot, bespoke, useTextures);
		}

		public void SetClayMode(bool clay)
		{
			Debug.Log("UnpackerManager >> SetClayMode >> " + clay);
			isUsingClay = clay;

			// With no pack engaged, only the flag is stored; HandleExit applies it once the next
			// load finishes.
			if (unpacker == null)
			{
				return;
			}

			// Both clay materials are made once and reused for every renderer and every later
			// toggle.
			if (clayMaterial == null)
			{
				clayMaterial = new Material(Unpacker.shaderDiffuse);
				clayMaterial.name = "clay";
				clayMaterial.SetColor("_Color", clayColor);
				Blender.Setup(clayMaterial, Zalrania.Unpack.Generation.BlendMode.Opaque);

				clayGlassMaterial = new Material(Unpacker.shaderTransparent);
				clayGlassMaterial.name = "alpha";
				clayGlassMaterial.SetColor("_Color", new Color(clayColor.r, clayColor.g, clayColor.b, 0.35f));
				Blender.Setup(clayGlassMaterial, Zalrania.Unpack.Generation.BlendMode.Transparent);
			}

			for (int i = 0; i < unpacker.renderers.Count; i++)
			{
				if (unpacker.renderers[i] != null)
				{
					Material original = unpacker.materials[i];
					// renderers and materials are parallel lists, matched by index. With clay on,
					// an original named "alpha" gets the translucent clay, at alpha 0.35, and
					// every other original gets the opaque one. With clay off, the original comes
					// back.
					unpacker.renderers[i].sharedMaterial = !clay ? original : original.name == "alpha" ? clayGlassMaterial : clayMaterial;
				}
			}
		}

		private void HandleMetadata(byte[] bytes)
		{
			try
			{
				// If parsing fails, modelData stays null and Explorer's tour reports that the
				// model has no scene.
				modelData = JsonUtils.Deserialize<Zalrania.Fetch.ModelData>(Encoding.UTF8.GetString(bytes));
			}
			catch (Exception e)
			{
				Debug.LogError("UnpackerManager >> HandleMetadata >> " + e.Message);
			}
		}

		private void HandleExit()
		{
			Debug.Log("UnpackerManager >> HandleExit >> " + unpacker.renderers.Count + " groups, bounds " + unpacker.bounds);

			if (isUsingClay)
			{
				SetClayMode(true);
			}

			// Progress is forced to 1 before completion, so listeners see a full bar even if the
			// last report from the Unpacker was lower.
			onUnpackProgress.Invoke(1f);
			onUnpackComplete.Invoke(unpacker.bounds);
		}
	}
}
