/*
 * Declares the events a feeder raises while loading pack files, plus the two virtual entry points
 * for web and disk loading, whose default bodies yield once and load nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Zalrania.Unpack.Feed
{
    public class FeederBase : MonoBehaviour
    {
        public class KubProgressEvent : UnityEvent<uint> { };
        public class TexProgressEvent : UnityEvent<uint> { };
        public class MetadataProgressEvent : UnityEvent<uint> { };
        public class EdgesProgressEvent : UnityEvent<uint> { };
        public class KubLoadEvent : UnityEvent<byte[], uint> { };
        public class TexLoadEvent : UnityEvent<byte[], uint> { };
        public class MetadataLoadEvent : UnityEvent<byte[], uint> { };
        public class EdgesLoadEvent : UnityEvent<byte[], uint> { };
        public class KubBuildEvent : UnityEvent<byte[]> { };
        public class TexBuildEvent : UnityEvent<byte[]> { };
        public class EdgesBuildEvent : UnityEvent<byte[]> { };

        /// <summary>
        /// Progress events carry the number of bytes received for one file.
        /// </summary>
        public KubProgressEvent onKubProgress = new KubProgressEvent();
        public TexProgressEvent onTexProgress = new TexProgressEvent();
        public MetadataProgressEvent onMetadataJsonProgress = new MetadataProgressEvent();
        public EdgesProgressEvent onEdgesProgress = new EdgesProgressEvent();

        /// <summary>
        /// Load events carry the file bytes and a cursor; FeederUnity passes the whole file with
        /// cursor 0.
        /// </summary>
        public KubLoadEvent onKubLoad = new KubLoadEvent();
        public TexLoadEvent onTexLoad = new TexLoadEvent();
        public MetadataLoadEvent onMetadataJsonLoad = new MetadataLoadEvent();
        public EdgesLoadEvent onEdgesLoad = new EdgesLoadEvent();

        /// <summary>
        /// Build events carry raw bytes for a parser; Feeder routes the geometry and texture ones
        /// to the Generator.
        /// </summary>
        public KubBuildEvent onKubBuild = new KubBuildEvent();
        public TexBuildEvent onTexBuild = new TexBuildEvent();
        public EdgesBuildEvent onEdgesBuild = new EdgesBuildEvent();

        public virtual IEnumerator LoadFromURL(string url, bool useTex = false) { yield return null; }

        public virtual IEnumerator ReadFromLocal(string folderPath, bool useTex = false) { yield return null; }
    }
}
