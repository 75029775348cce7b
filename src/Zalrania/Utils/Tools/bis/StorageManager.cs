/*
 * Keeps files in a local cache folder, one subfolder per key, under a platform-dependent root from
 * GetCachePath. Saving goes through SetCurrentPath, which creates the subfolder and stores it in
 * the shared static currentPath before the write. The snapshot readers fall back to that path when
 * given an empty id, so their result depends on the last save. Installed models are the subfolders
 * whose name starts with MODEL_PREFIX, each read through its metadata JSON file, and the recursive
 * delete keeps the cache root folder itself.
 */
using Zalrania.SharedFetcher.Descriptors;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace Zalrania.Utils.Tools.bis
{
    public class StorageManager
    {
        
        /// <summary>
        /// Subfolder names starting with this string count as installed models in
        /// GetInstalledModels and GetInstalledModelsCount.
        /// </summary>
        public static string MODEL_PREFIX = "KUB_MDL";
        public static string PACK_PREFIX = "KUB_PAC";

        /// <summary>
        /// Raised with the bare file name, not the full path, when a write throws; the exception
        /// itself is swallowed.
        /// </summary>
        public static WrtingErrorEvent onStorageWritingError = new WrtingErrorEvent();
        public class WrtingErrorEvent : UnityEvent<string> { }
        public delegate void LoadingFileDelegate(string bytes);

        /// <summary>
        /// Empty means unset. It is set by each SaveFile or SaveTextFile call and shared by every
        /// caller, since all members are static.
        /// </summary>
        private static string currentPath = string.Empty;
        public static bool CurrentPathIsSet { get { return currentPath != string.Empty; } }

        /// <summary>
        /// An empty id clears currentPath; otherwise the folder is the cache root plus the id, so
        /// "KUB_MDL42" gives ".../cache/KUB_MDL42", created if missing.
        /// </summary>
        private static void SetCurrentPath(string modelID)
        {
            if (modelID != string.Empty)
            {
                string path = GetCachePath();
                currentPath = path + modelID;
                CreateDirectoryIfNotExists(currentPath);
            }
            else
            {
                currentPath = string.Empty;
            }
        }

        /// <summary>
        /// An empty localKey leaves currentPath empty, so nothing is written and no error is
        /// raised; an existing file of the same name is overwritten.
        /// </summary>
        public static void SaveFile(string localKey, string fileName, byte[] bytes)
        {
            
            SetCurrentPath(localKey);
            
            if (currentPath != string.Empty)
            {
                // The folder was just created by SetCurrentPath, so this normally holds; otherwise
                // only an error is logged.
                if (Directory.Exists(currentPath))
                {
                    string _fileName = Path.Combine(currentPath, fileName);
                    try
                    {
                        File.WriteAllBytes(_fileName, bytes);
                    }
                    catch (Exception)
                    {
                        onStorageWritingError.Invoke(fileName);
                    }
                }
                else
                {
                    Debug.LogError("Directory not exist : " + currentPath);
                }
            }
        }

        /// <summary>
        /// Same flow as SaveFile, writing text instead of bytes.
        /// </summary>
        public static void SaveTextFile(string key, string fileName, string text)
        {
            SetCurrentPath(key);

            if (currentPath != string.Empty)
            {
                if (Directory.Exists(currentPath))
                {
                    string _fileName = Path.Combine(currentPath, fileName);
                    try
                    {
                        File.WriteAllText(_fileName, text);
                    }
                    catch (Exception)
                    {
                        onStorageWritingError.Invoke(fileName);
                    }
                }
                else
                {
                    Debug.LogError("Directory not exist : " + currentPath);
                }
            }
        }

        /// <summary>
        /// The root is persistentDataPath, except in standalone players. On macOS it is two levels
        /// above the data folder, which is the folder holding the app bundle; on Windows it is one
        /// level above, the folder holding the executable. The result ends with "cache/", so
        /// callers append ids directly, and the folder is created on any call that finds it
        /// missing.
        /// </summary>
        public static string GetCachePath()
        {
            string basePath = Application.persistentDataPath + "/";
            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                basePath = Application.dataPath + "/../../";
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                basePath = Application.dataPath + "/../";
            }

            string dataPath = basePath + "cache/";

            CreateDirectoryIfNotExists(dataPath);

            return dataPath;
        }

        private static void CreateDirectoryIfNotExists(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// Counts every subfolder of the cache, models or not.
        /// </summary>
        public static int GetDirectoriesCount()
        {
            string path = GetCachePath();
            string[] directories = Directory.GetDirectories(path);

            return directories.Length;
        }

        /// <summary>
        /// Returns the paths as Directory.GetDirectories gives them, each starting with the cache
        /// path, not bare folder names.
        /// </summary>
        public static string[] GetDirectoriesNames()
        {
            string path = GetCachePath();
            return Directory.GetDirectories(path);
        }

        /// <summary>
        /// An empty id leaves the path empty, and Directory.Exists is false for an empty string, so
        /// nothing is deleted rather than the whole cache.
        /// </summary>
        public static void DeleteDirectory(string pathId)
        {
            string path = string.Empty;
            if (pathId != string.Empty)
            {
                path = GetCachePath() + pathId;
            }
            Debug.Log("DeleteDirectory " + path);

            if (Directory.Exists(path))
            {
                DeleteDirectoryRecursively(path);
            }
        }

        /// <summary>
        /// Reads cache/projectId/filename as text, returning an empty string for an empty id or a
        /// missing file.
        /// </summary>
        public static string GetInfoFile(string projectId, string filename)
        {
            string path = string.Empty;
            if (projectId != string.Empty)
            {
                path = GetCachePath() + projectId + "/" + filename;
            }
            else
            {
                return string.Empty;
            }

            if (File.Exists(path))
            {
                return File.ReadAllText(path);
            }
            return string.Empty;
        }

        /// <summary>
        /// The folder is taken as given when isAbsolutePath is set, under the cache root for a
        /// non-empty id, and otherwise from the currentPath left by the last save. Returns null
        /// when no snapshot file exists there.
        /// </summary>
        internal static byte[] GetSnapshotFile(string pPath, bool isAbsolutePath = false)
        {
            string path = string.Empty;
            if (isAbsolutePath)
            {
                path = pPath + "/snapshot";
            }
            else if (pPath != string.Empty)
            {
                path = GetCachePath() + pPath + "/snapshot";
            }
            else
            {
                path = currentPath + "/snapshot";
            }
            if (File.Exists(path))
            {
                return File.ReadAllBytes(path);
            }

            return null;
        }

        /// <summary>
        /// Resolves the snapshot file like GetSnapshotFile without the absolute option and returns
        /// its path, or null when the file is missing.
        /// </summary>
        internal static string GetSnapshotPath(string id)
        {
            string path = string.Empty;
            if (id != string.Empty)
            {
                path = GetCachePath() + id + "/snapshot";
            }
            else
            {
                path = currentPath + "/snapshot";
            }
            if (File.Exists(path))
            {
                return path;
            }

            return null;
        }

        /// <summary>
        /// Empties the cache but keeps its root folder, since the recursive delete skips removing
        /// the cache path itself.
        /// </summary>
        public static void DeleteCache()
        {
            string cacheDirectoryPath = GetCachePath();
            DeleteDirectoryRecursively(cacheDirectoryPath);
        }

        /// <summary>
        /// Deletes files first, then each subfolder recursively, then the folder once it is empty.
        /// The root check is a plain string comparison with GetCachePath, trailing slash included.
        /// </summary>
        private static void DeleteDirectoryRecursively(string directoryPath)
        {
            string cachePath = GetCachePath();

            string[] filePaths = Directory.GetFiles(directoryPath);
            foreach (string filePath in filePaths)
            {
                DeleteFile(filePath);
            }

            string[] subDirectoryPaths = Directory.GetDirectories(directoryPath);
            foreach (string subDirectoryPath in subDirectoryPaths)
            {
                DeleteDirectoryRecursively(subDirectoryPath);
            }

            // Supprime le sous-dossier lui-même s'il est différent du dossier du cache
            if (directoryPath != cachePath)
            {
                Directory.Delete(directoryPath);
            }
        }

        private static bool DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                Debug.Log("delete : " + filePath);
                File.Delete(filePath);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sums file sizes by reading each file fully and recursing into subfolders; a missing
        /// folder gives 0.
        /// </summary>
        private static float GetDirectorySize(string directoryPath)
        {
            float size = 0;
            if (Directory.Exists(directoryPath))
            {
                string[] filePaths = Directory.GetFiles(directoryPath);
                foreach (string filePath in filePaths)
                {
                    byte[] content = File.ReadAllBytes(filePath);
                    size += content.Length;
                }

                string[] subDirectoryPaths = Directory.GetDirectories(directoryPath);
                foreach (string subDirectoryPath in subDirectoryPaths)
                {
                    size += GetDirectorySize(subDirectoryPath);
                }
            }
            return size;
        }

        /// <summary>
        /// Parses each installed model's metadata and matches the argument against either its id or
        /// its localKey.
        /// </summary>
        public static bool CheckModelExistance(string mid)
        {
            string[] models = GetInstalledModels();
            foreach (string item in models)
            {
                ModelDescriptor model = JsonUtils.Deserialize<ModelDescriptor>(item);
                if (model.id == mid || model.localKey == mid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the raw metadata JSON of each model folder, unparsed; a folder without a
        /// metadata file contributes an empty string.
        /// </summary>
        public static string[] GetInstalledModels()
        {
            string[] directories = GetDirectoriesNames();
            Debug.Log("StorageManager >> GetInstalledModels >> " + directories);
            List<string> jsons = new List<string>();
            foreach (var directory in directories)
            {
                // The last segment after '/' is the folder name tested against the prefix.
                string[] directory_splited = directory.Split(new char[] { '/' });

                if (directory_splited[directory_splited.Length - 1].StartsWith(MODEL_PREFIX))
                {
                    jsons.Add(GetInfoFile(directory_splited[directory_splited.Length - 1], "metadata"));
                }
            }

            return jsons.ToArray();
        }

        /// <summary>
        /// Counts the same folders GetInstalledModels reads, without loading their metadata.
        /// </summary>
        public static int GetInstalledModelsCount()
        {
            int count = 0;
            string[] directories = GetDirectoriesNames();
            foreach (var directory in directories)
            {
                string[] directory_splited = directory.Split(new char[] { '/' });

                if (directory_splited[directory_splited.Length - 1].StartsWith(MODEL_PREFIX))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Reads text relative to the cache root or, with isAbsolutePath, from the given folder.
        /// Unlike GetInfoFile, it returns null rather than an empty string when the file is
        /// missing.
        /// </summary>
        public static string GetFileContent(string filePath, string fileName, bool isAbsolutePath = false)
        {
            string path = string.Empty;
            if (isAbsolutePath)
            {
                path = filePath + "/" + fileName;
            }
            else
            {
                path = GetCachePath() + filePath + "/" + fileName;
            }

            Debug.Log(path);
            if (File.Exists(path))
            {
                return File.ReadAllText(path);
            }
            return null;
        }
    }
}
