/*
 * Drives one pack build from start to finish. Build copies the shared shaders into Blender and
 * forwards the Generator's group, edges, progress and bounds events to the Unpacker, then starts
 * DoBuild. DoBuild connects the inherited load events to the Generator and picks web or disk
 * loading from the path prefix. It then polls until the Generator reports geometry and textures
 * done, signals exit and destroys its own GameObject. Awake must run before Build, since Build
 * uses the Generator that Awake creates.
 */
using Zalrania.Unpack.Generation;
using System.Collections;
using UnityEngine;

namespace Zalrania.Unpack.Feed
{
    public class Feeder : FeederUnity
    {
        private Generator generator;

        private Unpacker unpacker;

        public void Build(Unpacker unpacker, string packPath, Transform root, float bespoke, bool useTex)
        {
            this.unpacker = unpacker;
            generator.root = root;
            generator.bespoke = bespoke;
            // The shaders must be in place before parsing starts, because material and edge
            // generation read them from Blender's static fields.
            Blender.shaderDiffuse = Unpacker.shaderDiffuse;
            Blender.shaderCutOut = Unpacker.shaderCutOut;
            Blender.shaderTransparent = Unpacker.shaderTransparent;
            Blender.shaderDiffuseDistorted = Unpacker.shaderDistortedDiffuse;
            Blender.shaderCutOutDistorted = Unpacker.shaderDistortedCutOut;
            Blender.shaderTransparentDistorted = Unpacker.shaderDistortedTransparent;
            Blender.shaderDiffuseColor = Unpacker.shaderColorDiffuse;
            Blender.shaderTransparentColor = Unpacker.shaderColorTransparent;
            Blender.shaderEdges = Unpacker.shaderEdges;

            // Group, edges and progress reports go straight to the Unpacker; bounds come from the
            // KubParser through AddBoundsChangeListener.
            generator.onGroup.AddListener(unpacker.OnGroup);
            generator.onEdges.AddListener(unpacker.OnEdges);
            generator.onProgress.AddListener(unpacker.OnProgress);
            generator.AddBoundsChangeListener(unpacker.OnBounds);
            StartCoroutine(DoBuild(packPath, useTex));
        }

        private void Awake()
        {
            generator = gameObject.AddComponent<Generator>();
        }

        private IEnumerator DoBuild(string packPath, bool useTex = false)
        {
            // Listeners are attached before loading starts, so no delivered file is missed.
            onKubProgress.AddListener(OnProgressGeometry);
            onTexProgress.AddListener(OnProgressTexture);
            onKubLoad.AddListener(OnLoadGeometry);
            onTexLoad.AddListener(OnLoadTextures);
            onMetadataJsonLoad.AddListener(OnLoadMetadata);
            onEdgesLoad.AddListener(OnLoadEdges);
            onKubBuild.AddListener(generator.BuildGeometry);
            onTexBuild.AddListener(generator.BuildTextures);

            unpacker.OnEnter.Invoke();

            generator.Initialize(useTex);

            if (packPath.StartsWith("https://") || packPath.StartsWith("http://") || packPath.StartsWith("file://") || packPath.StartsWith("jar:file://"))
            {
                StartCoroutine(LoadFromURL(packPath, useTex));
            }
            else
            {
                StartCoroutine(ReadFromLocal(packPath, useTex));
            }

            // IsBuilding stays true from Initialize until both parsers have raised their
            // post-parse events; edges are not part of this check.
            while (generator.IsBuilding())
            {
                yield return new WaitForSeconds(0.1f);
            }

            unpacker.OnExit.Invoke();

            // Destroys this GameObject together with the Generator added in Awake.
            DestroyImmediate(gameObject);
        }

        private void OnProgressGeometry(uint offset)
        {
            generator.KubOffset = offset;
        }

        private void OnProgressTexture(uint offset)
        {
            generator.TexOffset = offset;
        }

        /// <summary>
        /// The loaders in FeederUnity always pass cursor 0 with the complete file, so that call
        /// records the byte count and starts parsing.
        /// </summary>
        private void OnLoadGeometry(byte[] bytes, uint cursor)
        {
            if (cursor == 0)
            {
                generator.KubOffset = (uint)bytes.Length;
                generator.BuildGeometry(bytes);
            }
        }

        private void OnLoadTextures(byte[] bytes, uint cursor)
        {
            if (cursor == 0)
            {
                generator.TexOffset = (uint)bytes.Length;
                generator.BuildTextures(bytes);
            }
        }

        private void OnLoadMetadata(byte[] bytes, uint cursor)
        {
            if (cursor == 0)
            {
                unpacker.OnMetadata.Invoke(bytes);
            }
        }

        private void OnLoadEdges(byte[] bytes, uint cursor)
        {
            if (cursor == 0)
            {
                generator.BuildEdges(bytes);
            }
        }
    }
}
