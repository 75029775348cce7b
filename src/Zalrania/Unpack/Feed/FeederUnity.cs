/*
 * Fetches the four pack files, kub.bin, etc1.bin, metadata.json and edges.bin, from a URL or a
 * folder. Each file goes to its matching progress and load events as one byte array with cursor 0.
 * Web loads run as four parallel coroutines, so the files can arrive in any order, while local
 * reads happen one after another after a one-frame wait. A failed download or an empty local file
 * raises no events.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Zalrania.Unpack.Feed
{
    public class FeederUnity : FeederBase
    {
        public override IEnumerator LoadFromURL(string url, bool useTex = false)
        {
            string urlKub = url + "/kub.bin";
            string urlTex = url + "/etc1.bin";
            string urlJsonMetadata = url + "/metadata.json";
            string urlEdges = url + "/edges.bin";

            // Each file gets its own coroutine; this method returns after one frame without
            // waiting for them.
            StartCoroutine(LoadFile(urlKub, onKubProgress, onKubLoad));
            StartCoroutine(LoadFile(urlTex, onTexProgress, onTexLoad));
            StartCoroutine(LoadFile(urlJsonMetadata, onMetadataJsonProgress, onMetadataJsonLoad));
            StartCoroutine(LoadFile(urlEdges, onEdgesProgress, onEdgesLoad));

            yield return null;
        }

        private IEnumerator LoadFile(string url, UnityEvent<uint> onProgress, UnityEvent<byte[], uint> onLoad)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                request.SetRequestHeader("Accept-Encoding", "gzip");

                yield return request.SendWebRequest();

                if (request.error != null)
                {
                    Debug.Log("Error while trying to load " + url + " - " + request.error);
                }
                else
                {
                    var bytes = request.downloadHandler.data;
                    // A body that the response header still marks as gzip is inflated here before
                    // being passed on.
                    if (request.GetResponseHeader("content-encoding") == "gzip")
                    {
                        var unzipped = new MemoryStream();
                        using (var unzipper = new System.IO.Compression.GZipStream(new MemoryStream(bytes), System.IO.Compression.CompressionMode.Decompress)) unzipper.CopyTo(unzipped);
                        bytes = unzipped.ToArray();
                    }
                    onProgress.Invoke((uint)bytes.Length);
                    onLoad.Invoke(bytes, 0);

                    request.Dispose();
                }
            }

            yield return null;
        }

        public override IEnumerator ReadFromLocal(string folderPath, bool useTex = false)
        {
            string urlKub = folderPath + "/kub.bin";
            string urlTex = folderPath + "/etc1.bin";
            string urlJsonMetadata = folderPath + "/metadata.json";
            string urlEdges = folderPath + "/edges.bin";

            // Waiting one frame keeps the synchronous events from firing inside the StartCoroutine
            // call that started this coroutine.
            yield return null;

            ReadFile(urlKub, onKubProgress, onKubLoad);
            ReadFile(urlTex, onTexProgress, onTexLoad);
            ReadFile(urlJsonMetadata, onMetadataJsonProgress, onMetadataJsonLoad);
            // edges.bin is read only when it exists and has content, whereas the other three files
            // are read without that check.
            if (File.Exists(urlEdges) && !string.IsNullOrEmpty(File.ReadAllText(urlEdges)))
            {
                ReadFile(urlEdges, onEdgesProgress, onEdgesLoad);
            }

            yield return null;
        }

        private void ReadFile(string filePath, UnityEvent<uint> onProgress, UnityEvent<byte[], uint> onLoad)
        {
            var bytes = File.ReadAllBytes(filePath);

            // An empty file is logged and skipped, so its load event never fires.
            if (bytes.Length == 0)
            {
                Debug.LogError("File empty: " + filePath);
                return;
            }

            onProgress.Invoke((uint)bytes.Length);
            onLoad.Invoke(bytes, 0);
        }
    }
}
