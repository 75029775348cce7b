using System;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Zalrania.Unpack.Generation
{
    /// <summary>
    /// This class only holds data. Nothing here keeps vector3Count, color32Count, modelCount or
    /// nodeCount equal to the lengths of their arrays.
    /// </summary>
    public sealed class KubFormat
    {
        public short version = 1;
        public uint textureCount;
        public float fov;
        public KubMaterial[] materials;
        public int opaqueColorMaterial = -1;
        public int alphaColorMaterial = -1;
        public byte vector3Encoding;
        public byte color32Encoding;
        public string textureName;
        public byte colorType;
        public uint vector3Count, color32Count, modelCount, nodeCount;
        public KubGroup billboardGroup;
        public Vector3[] vector3Data;
        public Color32[] color32Data;
        public KubModel[] models;
        public KubNode[] nodes;
        public KubGroup[] groups;
        public Bounds bounds;
        public float scale;
        public Vector3 offset;
        public Matrix4x4 mAabox;

        public const float maxSize = 101f;
        public const float minSize = 99f;
    }

    public sealed class KubMaterial
    {
        public byte shader;
        public int texture;
        public byte colorR;
        public byte colorG;
        public byte colorB;
        public byte colorA;
    }
}
