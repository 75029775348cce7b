/*
 * Turns parsed pack data into Unity objects under root: one pooled mesh GameObject per kub group,
 * a line mesh for edges, and materials that it hands to the texture parser. Awake creates the
 * pooler and both parsers. Start wires the KubParser's pre, group and post events to PreGenerate,
 * GenerateGroup, PostKubParse and PostGenerate, and routes onPreParse to the texture parser.
 * Initialize must run before each build, since it sets the two busy flags that IsBuilding reports
 * and the parsers' post events clear. Group 0 triggers material creation. Edges wait until
 * PreGenerate has stored the kub whose scale and offset they need.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace Zalrania.Unpack.Generation
{
    public class BoundsEvent : UnityEvent<Bounds, float> { }
    public class PreParseEvent : UnityEvent<KubFormat, Material[]> { }
    public class PostParseEvent : UnityEvent { }
    public class GroupEvent : UnityEvent<GameObject> { }
    public class EdgesEvent : UnityEvent<GameObject> { }
    public class ProgressEvent : UnityEvent<float> { }

    public class Generator : MonoBehaviour
    {
        /// <summary>
        /// Indexed by kub material index; rebuilt when group 0 is generated and read by every
        /// group's renderer.
        /// </summary>
        Material[] materials;
        private Pooler pooler;
        private TexParser texParser;
        private KubParser kubParser;
        /// <summary>
        /// Cleared in PreGenerate and filled with one object per generated group.
        /// </summary>
        private List<GameObject> generatedObjects = new List<GameObject>();
        private bool buildingGeometry;
        private bool buildingTextures;
        /// <summary>
        /// Copied into the KubParser by Initialize, so it must be set before that call.
        /// </summary>
        public float bespoke;
        /// <summary>
        /// Parent of every group object and of the edges object.
        /// </summary>
        public Transform root;
        /// <summary>
        /// Latest fraction from each side; onProgress always reports their average.
        /// </summary>
        private float texProgress;
        private float geoProgress;
        /// <summary>
        /// Null until PreGenerate stores the current kub; Initialize clears it so ParseEdges waits
        /// for the new build.
        /// </summary>
        private KubFormat kubForEdges;
        /// <summary>
        /// Scratch object that exists only between PreGenerate and PostGenerate.
        /// </summary>
        private GameObject auxGameObject;
        private Dictionary<int, List<Material>> materialsByTexture;

        public BoundsEvent onBoundsChange = new BoundsEvent();
        public PreParseEvent onPreParse = new PreParseEvent();
        public PostParseEvent onPostParse = new PostParseEvent();
        public GroupEvent onGroup = new GroupEvent();
        public EdgesEvent onEdges = new EdgesEvent();
        public ProgressEvent onProgress = new ProgressEvent();

        private void Awake()
        {
            pooler = ScriptableObject.CreateInstance<Pooler>();
            texParser = ScriptableObject.CreateInstance<TexParser>();
            kubParser = ScriptableObject.CreateInstance<KubParser>();
        }

        private void Start()
        {
            onPreParse.AddListener(texParser.PreParse);
            texParser.onPostTexParse.AddListener(PostTexParse);
            texParser.onTextureProgress.AddListener(updateTexProgress);

            // PostKubParse and PostGenerate both listen to the post event and run in registration
            // order: the flag is cleared first, then cleanup runs.
            kubParser.onPostKubParse.AddListener(PostKubParse);
            kubParser.onPreKubParse.AddListener(PreGenerate);
            kubParser.onKubParseGroup.AddListener(GenerateGroup);
            kubParser.onPostKubParse.AddListener(PostGenerate);
        }

        /// <summary>
        /// Example: geometry at 0.5 and textures at 0.25 report 0.375.
        /// </summary>
        public void updateTexProgress(float progress)
        {
            texProgress = progress;
            onProgress.Invoke((geoProgress + texProgress) / 2f);
        }

        /// <summary>
        /// Hooks the KubParser's own bounds event, which also carries the bounds center;
        /// onBoundsChange here carries only bounds and scale.
        /// </summary>
        public void AddBoundsChangeListener(UnityAction<Bounds, float, Vector3> action)
        {
            kubParser.onBoundsChange.AddListener(action);
        }

        private void PostKubParse()
        {
            buildingGeometry = false;
            onPostParse.Invoke();
        }

        private void PostTexParse()
        {
            buildingTextures = false;
        }

        /// <summary>
        /// Zeroes both parser offsets and sets both busy flags, so IsBuilding is true until each
        /// parser's post event fires; then the pools are reset and unused memory and assets are
        /// released before new data arrives.
        /// </summary>
        public void Initialize(bool useTex = false)
        {
            kubParser.bespoke = bespoke;
            KubOffset = 0;
            TexOffset = 0;
            kubForEdges = null;
            buildingGeometry = true;
            buildingTextures = true;
            texParser.Initialize(useTex);

            pooler.ResetPools();
            GC.Collect();
            Resources.UnloadUnusedAssets();
        }

        public bool IsBuilding()
        {
            return buildingTextures || buildingGeometry;
        }

        /// <summary>
        /// The parsers are ScriptableObjects, which cannot run coroutines, so their Parse
        /// enumerators run on this component.
        /// </summary>
        public void BuildTextures(byte[] texData)
        {
            StartCoroutine(texParser.Parse(texData));
        }

        public void BuildGeometry(byte[] kubData)
        {
            StartCoroutine(kubParser.Parse(kubData));
        }

        public void BuildEdges(byte[] edgesData)
        {
            StartCoroutine(ParseEdges(edgesData));
        }

        /// <summary>
        /// Polls once per frame until PreGenerate has stored the kub, because the points are placed
        /// with its scale and offset.
        /// </summary>
        public IEnumerator ParseEdges(byte[] edgesData)
        {
            while (kubForEdges == null)
            {
                yield return null;
            }

            if (Blender.shaderEdges != null)
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(edgesData));

                // Each point is three 4-byte floats and a trailing remainder is ignored; for
                // example, 30 bytes give 2 points.
                int pointCount = edgesData.Length / 12;
                Vector3[] vertices = new Vector3[pointCount];
                int[] indices = new int[pointCount];
                for (int i = 0; i < pointCount; i++)
                {
                    float x = BitConverter.ToSingle(reader.ReadBytes(4), 0);
                    float y = BitConverter.ToSingle(reader.ReadBytes(4), 0);
                    float z = BitConverter.ToSingle(reader.ReadBytes(4), 0);

                    Vector3 offset = kubForEdges.offset;
                    float edgeScale = kubForEdges.scale;
                    // edges.bin stores kub units relative to the bounds center, so scaling and
                    // then adding the center places the points in the same space as the groups.
                    var scaledPoint = new Vector3(x, y, z) * edgeScale + offset;

                    vertices[i] = scaledPoint;
                    indices[i] = i;
                }

                GameObject edgesObject = new GameObject("Edges");
                edgesObject.transform.parent = root;
                edgesObject.transform.localPosition = Vector3.zero;
                edgesObject.transform.localScale = Vector3.one;
                edgesObject.transform.rotation = Quaternion.identity;

                var mesh = new Mesh();
                // 32-bit indices allow more than 65535 points in one mesh.
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                mesh.vertices = vertices;
                // With line topology and indices 0..n-1, consecutive pairs form segments: points
                // 0-1, then 2-3, and so on.
                mesh.SetIndices(indices, MeshTopology.Lines, 0, true);

                var meshFilter = edgesObject.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = mesh;
                var meshRenderer = edgesObject.AddComponent<MeshRenderer>();
                meshRenderer.material = new Material(Blender.shaderEdges);

                onEdges.Invoke(edgesObject);
            }
            else
            {
                // Without the edge shader, no object is created and onEdges is not raised.
                Debug.LogWarning("ParseEdges failed: edgesShader missing.");
            }

            yield return null;
        }

        /// <summary>
        /// Passes straight through to the texture parser's offset; Feeder sets it to the received
        /// byte count.
        /// </summary>
        public uint TexOffset
        {
            get
            {
                return texParser.offset;
            }
            set
            {
                texParser.offset = value;
            }
        }

        public uint KubOffset
        {
            get
            {
                return kubParser.offset;
            }
            set
            {
                kubParser.offset = value;
            }
        }

        /// <summary>
        /// Runs from the KubParser's pre-parse event, after bounds are computed and before any
        /// group is read.
        /// </summary>
        public void PreGenerate(KubFormat kub)
        {
            onBoundsChange.Invoke(kub.bounds, kub.scale);
            kubForEdges = kub;

            transform.position = Vector3.zero;
            generatedObjects.Clear();

            auxGameObject = new GameObject();
            auxGameObject.name = "_Aux";
        }

        /// <summary>
        /// Runs once all groups are built; it drops the scratch object and releases unused memory
        /// and assets.
        /// </summary>
        public void PostGenerate()
        {
            DestroyImmediate(auxGameObject);
            GC.Collect();
            Resources.UnloadUnusedAssets();
        }

        public void GenerateGroup(KubFormat kub, int groupIndex)
        {
            // Groups arrive in order from index 0, so building materials here fills the array
            // before any renderer needs it.
            if (groupIndex == 0)
            {
                GenerateMaterials(kub);
            }

            GameObject groupObject = pooler.GetGameObject();
            generatedObjects.Add(groupObject);

            KubGroup kubGroup = kub.groups[groupIndex];
            groupObject.name = "Group" + groupIndex;
            groupObject.transform.parent = root;
            groupObject.transform.localPosition = Vector3.zero;
            groupObject.transform.localScale = Vector3.one;
            groupObject.transform.rotation = Quaternion.identity;
            int totalVertexCount = 0;
            int totalTriangleVertexCount = 0;
            // The first pass only sums counts, so the combined arrays can be allocated once at
            // their final size.
            for (uint j = kubGroup.firstNode; j < kubGroup.firstNode + kubGroup.nodeCount; j++)
            {
                uint model = kub.nodes[j].model;
                KubModel kubModel = kub.models[model];
                totalVertexCount += kubModel.GetVertCount();
                totalTriangleVertexCount += kubModel.GetTriVertCount();
            }

            Vector3[] vertices = new Vector3[totalVertexCount];
            Vector3[] normals = new Vector3[totalVertexCount];
            int[] indices = new int[totalTriangleVertexCount];

            // Attribute flags come from the first node's model and apply to the whole group: bit 0
            // for colours, bit 1 for UVs, bit 2 for UV2. UV2 is allocated only when UVs are
            // present.
            KubModel kubModelToCheck = kub.models[kub.nodes[kubGroup.firstNode].model];
            BitArray flags = new BitArray(new byte[] { kubModelToCheck.flag });

            bool hasColors = flags[0];
            bool hasUvs = flags[1];
            bool hasUv2 = flags[2];

            Vector2[] uvs = null;
            Vector2[] uvs2 = null;
            Color32[] colors32 = null;
            if (hasColors)
            {
                colors32 = new Color32[totalVertexCount];
            }
            if (hasUvs)
            {
                uvs = new Vector2[totalVertexCount];
                if (hasUv2)
                {
                    uvs2 = new Vector2[totalVertexCount];
                }
            }

            int vertexOffset = 0;
            int triangleOffset = 0;
            for (uint k = kubGroup.firstNode; k < kubGroup.firstNode + kubGroup.nodeCount; k++)
            {
                KubNode kubNode = kub.nodes[k];
                uint model = kubNode.model;
                KubModel kubModel = kub.models[model];

                for (int vertexIndex = 0; vertexIndex < kubModel.GetVertCount(); vertexIndex++)
                {
                    Vector3 vertex = kubModel.GetVertex(vertexIndex) * kub.scale;
                    Vector3 normal = kubModel.GetNormal(vertexIndex);
                    // Non-billboard vertices are moved into pack space by the node matrix, and
                    // normals use its inverse transpose so they stay perpendicular under
                    // non-uniform scale; billboard groups keep model-space coordinates.
                    if (!kubGroup.isBillboard)
                    {
                        vertices[vertexOffset + vertexIndex] = kubNode.transformMatrix.MultiplyPoint(vertex);
                        normals[vertexOffset + vertexIndex] = kubNode.transformMatrix.inverse.transpose.MultiplyVector(normal);
                        continue;
                    }

                    vertices[vertexOffset + vertexIndex] = vertex;
                    normals[vertexOffset + vertexIndex] = normal;
                }

                if (hasUvs)
                {
                    for (int uvIndex = 0; uvIndex < kubModel.GetVertCount(); uvIndex++)
                    {
                        uvs[vertexOffset + uvIndex] = kubModel.GetUV(uvIndex);
                    }

                    if (hasUv2)
                    {
                        for (int uv2Index = 0; uv2Index < kubModel.GetVertCount(); uv2Index++)
                        {
                            // Only the x component of the second UV set is kept; y is always 0.
                            uvs2[vertexOffset + uv2Index] = new Vector2(kubModel.GetUV2(uv2Index).x, 0f);
                        }
                    }
                }

                // Models without colours leave their slots at the default Color32 (0,0,0,0).
                if (hasColors && kubModel.HasColors())
                {
                    for (int colorIndex = 0; colorIndex < kubModel.GetVertCount(); colorIndex++)
                    {
                        colors32[vertexOffset + colorIndex] = kubModel.GetColor(colorIndex);
                    }
                }

                // A negative determinant means the node mirrors geometry, which flips winding, so
                // the second and third corners are swapped to restore it; for example, triangle
                // (a,b,c) is emitted as (a,c,b).
                ushort secondCorner = 1;
                ushort thirdCorner = 2;
                if (kubNode.transformMatrix.determinant < 0f)
                {
                    secondCorner++;
                    thirdCorner--;
                }

                for (int tri = 0; tri < kubModel.GetTriVertCount(); tri += 3)
                {
                    int firstIndex = kubModel.GetTriangleVertexIndex(tri);
                    int secondIndex = kubModel.GetTriangleVertexIndex(tri + secondCorner);
                    int thirdIndex = kubModel.GetTriangleVertexIndex(tri + thirdCorner);

                    // mirror faces
                    if (kubModel.hasReversedTriangles)
                    {
                        // Models that share another model's triangles are marked reversed and swap
                        // again; when the node also mirrors, the two swaps cancel and (a,b,c) is
                        // kept.
                        var temp = thirdIndex;
                        thirdIndex = secondIndex;
                        secondIndex = temp;
                    }

                    // Model-local indices are shifted by the vertices already written; for
                    // example, after a 4-vertex model, local index 0 becomes 4.
                    indices[triangleOffset + tri] = vertexOffset + firstIndex;
                    indices[triangleOffset + tri + 1] = vertexOffset + secondIndex;
                    indices[triangleOffset + tri + 2] = vertexOffset + thirdIndex;
                }

                vertexOffset += kubModel.GetVertCount();
                triangleOffset += kubModel.GetTriVertCount();
            }

            Mesh mesh = pooler.GetMesh();
            mesh.vertices = vertices;
            mesh.normals = normals;

            if (hasUvs)
            {
                mesh.uv = uvs;
                if (hasUv2)
                {
                    mesh.uv2 = uvs2;
                }
            }

            if (hasColors)
            {
                mesh.colors32 = colors32;
            }

            // Triangles are assigned after the vertex array, because Unity checks the indices
            // against the current vertex count.
            mesh.triangles = indices;
            mesh.RecalculateBounds();

            // The pooled object must already carry a MeshFilter and a MeshRenderer.
            MeshFilter meshFilter = groupObject.GetComponent<MeshFilter>();
            meshFilter.sharedMesh = mesh;

            MeshRenderer meshRenderer = groupObject.GetComponent<MeshRenderer>();
            meshRenderer.material = materials[kubGroup.material];

            onGroup.Invoke(groupObject);

            // Example: after group index 2 of 4, geometry progress is 0.75.
            geoProgress = (float)(groupIndex + 1) / kubParser.GroupCount;
            onProgress.Invoke((geoProgress + texProgress) / 2f);

            // The renderer is enabled only after its mesh and material are set.
            meshRenderer.enabled = true;
        }

        private void GenerateMaterials(KubFormat kub)
        {
            // Maps each kub shader value to the blend mode passed to Blender.Setup.
            Dictionary<KubShaderEnum, BlendMode> blendModes = new Dictionary<KubShaderEnum, BlendMode>();
            blendModes[KubShaderEnum.NORMAL] = BlendMode.Opaque;
            blendModes[KubShaderEnum.ALPHA] = BlendMode.Transparent;
            blendModes[KubShaderEnum.ALPHATEST] = BlendMode.Cutout;
            blendModes[KubShaderEnum.NORMAL_DISTORTED] = BlendMode.OpaqueDistorted;
            blendModes[KubShaderEnum.ALPHA_DISTORTED] = BlendMode.TransparentDistorted;
            blendModes[KubShaderEnum.ALPHATEST_DISTORTED] = BlendMode.CutoutDistorted;
            materials = new Material[kub.materials.Length];

            for (int i = 0; i < materials.Length; i++)
            {
                var mat = pooler.GetMaterial();
                mat.name = i.ToString();

                // The indices named by opaqueColorMaterial and alphaColorMaterial get the colour
                // shaders instead of the entry's own shader; -1 matches no index.
                if (kub.opaqueColorMaterial == i)
                {
                    var newMat = pooler.GetMaterial();
                    newMat.shader = Blender.shaderDiffuseColor;
                    newMat.name = "opaqueColorMaterial";
                    Blender.Setup(newMat, BlendMode.OpaqueColor);
                    materials[i] = newMat;
                    continue;
                }

                if (kub.alphaColorMaterial == i)
                {
                    var newMat = pooler.GetMaterial();
                    newMat.shader = Blender.shaderTransparentColor;
                    newMat.name = "alphaColorMaterial";
                    Blender.Setup(newMat, BlendMode.TransparentColor);
                    materials[i] = newMat;
                    newMat.name = "alpha";
                    continue;
                }

                KubMaterial kubMaterial = kub.materials[i];
                Shader shader = Blender.shaderDiffuse;
                switch ((KubShaderEnum)kubMaterial.shader)
                {
                    case KubShaderEnum.NORMAL:
                        shader = Blender.shaderDiffuse;
                        break;
                    case KubShaderEnum.NORMAL_DISTORTED:
                        shader = Blender.shaderDiffuseDistorted;
                        break;
                    case KubShaderEnum.ALPHATEST:
                        shader = Blender.shaderCutOut;
                        break;
                    case KubShaderEnum.ALPHATEST_DISTORTED:
                        shader = Blender.shaderCutOutDistorted;
                        break;
                    case KubShaderEnum.ALPHA:
                        shader = Blender.shaderTransparent;
                        // Transparent materials are named alpha, as is the alpha colour material
                        // above.
                        mat.name = "alpha";
                        break;
                    case KubShaderEnum.ALPHA_DISTORTED:
                        shader = Blender.shaderTransparentDistorted;
                        mat.name = "alpha";
                        break;
                }

                mat.shader = shader;
                Blender.Setup(mat, blendModes[(KubShaderEnum)kubMaterial.shader]);

                var color = new Color32(kubMaterial.colorR, kubMaterial.colorG, kubMaterial.colorB, kubMaterial.colorA);
                // The entry's RGBA bytes become the material's _Color tint.
                mat.SetColor("_Color", color);
                materials[i] = mat;
            }

            // Hands the finished materials to the texture parser through its PreParse listener.
            onPreParse.Invoke(kub, materials);
        }
    }
}
