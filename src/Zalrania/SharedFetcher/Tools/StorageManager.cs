/*
 * Static file helpers around one cache directory under Application.persistentDataPath. Ids become
 * keys with a prefix, keys become cache paths, and model folders are found by that prefix and read
 * back through their metadata files. Reads and writes catch exceptions and log them, answering
 * with an empty string, null or a Result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zalrania.SharedFetcher.Descriptors;
using Bis = Zalrania.Utils.Tools.bis.StorageManager;

namespace Zalrania.SharedFetcher.Tools
{
	public static class StorageManager
	{
		public enum Result
		{
			SUCCESS,
			NO_DIRECTORY,
			WRITE_ERROR
		}

		/// <summary>
		/// PlayerPrefs key under which SetLastUsedPack stores the pack id.
		/// </summary>
		private const string LAST_USED_PACK_PREF = "lastUsedPack";

		/* Paths */

		private static string CachePath
		{
			// Ends with a slash so keys can be appended directly: a key k gives
			// persistentDataPath/cache/k.
			get { return Application.persistentDataPath + "/cache/"; }
		}

		public static string sharedCachePath
		{
			// Creates the directory on every read, so callers get a path that exists unless
			// creation failed, which is only logged.
			get
			{
				CreateDirectory(CachePath);
				return CachePath;
			}
		}

		public static string oculusGoPairingCodePath
		{
			// Sits outside the cache folder, so DeleteCache leaves it in place.
			get { return Path.Combine(Application.persistentDataPath, "oculusGoPairingCode"); }
		}

		public static string GetModelKey(string modelId)
		{
			return Bis.MODEL_PREFIX + modelId;
		}

		public static string GetPackKey(string packId)
		{
			return Bis.PACK_PREFIX + packId;
		}

		public static string GetModelPath(string modelKey)
		{
			return CachePath + modelKey;
		}

		public static string GetPackPath(string packKey)
		{
			return CachePath + packKey;
		}

		/* Files */

		public static string ReadTextFile(string dir, string fileName)
		{
			string path = Path.Combine(dir, fileName);
			try
			{
				// A missing file and a read error both give an empty string, so callers cannot
				// tell them apart.
				return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
			}
			catch (Exception e)
			{
				Debug.LogError("StorageManager >> ReadTextFile >> " + path + " >> " + e.Message);
				return string.Empty;
			}
		}

		public static byte[] ReadBinaryFile(string dir, string fileName)
		{
			string path = Path.Combine(dir, fileName);
			try
			{
				return File.Exists(path) ? File.ReadAllBytes(path) : null;
			}
			catch (Exception e)
			{
				Debug.LogError("StorageManager >> ReadBinaryFile >> " + path + " >> " + e.Message);
				return null;
			}
		}

		public static Result SaveTextFile(string dir, string fileName, string text)
		{
			// The directory is not created here; a missing one returns NO_DIRECTORY without
			// raising the writing-error event.
			if (!Directory.Exists(dir))
			{
				Debug.LogError("StorageManager >> SaveTextFile >> Directory not exist : " + dir);
				return Result.NO_DIRECTORY;
			}
			try
			{
				File.WriteAllText(Path.Combine(dir, fileName), text);
				return Result.SUCCESS;
			}
			catch (Exception e)
			{
				Debug.LogError("StorageManager >> SaveTextFile >> " + fileName + " >> " + e.Message);
				// Only the file name is passed to the event, not the full path.
				Bis.onStorageWritingError.Invoke(fileName);
				return Result.WRITE_ERROR;
			}
		}

		/* Directories */

		public static void CreateDirectory(string dir)
		{
			try
			{
				Directory.CreateDirectory(dir);
			}
			catch (Exception e)
			{
				Debug.LogError("StorageManager >> CreateDirectory >> " + dir + " >> " + e.Message);
			}
		}

		public static void DeleteDirectory(string dir)
		{
			Debug.Log("StorageManager >> DeleteDirectory >> " + dir);
			try
			{
				// The delete is recursive and removes every file and subfolder.
				if (Directory.Exists(dir)) Directory.Delete(dir, true);
			}
			catch (Exception e)
			{
				Debug.LogError("StorageManager >> DeleteDirectory >> " + dir + " >> " + e.Message);
			}
		}

		public static void DeleteCache()
		{
			DeleteDirectory(CachePath);
		}

		/* Models */

		public static ModelDescriptor[] GetInstalledModels()
		{
			List<ModelDescriptor> models = new List<ModelDescriptor>();
			if (!Directory.Exists(CachePath)) return models.ToArray();

			string[] directories = Directory.GetDirectories(CachePath, Bis.MODEL_PREFIX + "*");
			// File system order is not guaranteed, so an ordinal sort keeps the list in the same
			// order on every platform.
			Array.Sort(directories, StringComparer.Ordinal);
			foreach (string directory in directories)
			{
				string text = ReadTextFile(directory, "metadata");
				// A folder whose metadata cannot be parsed is logged and skipped rather than
				// ending the scan.
				try
				{
					ModelDescriptor model = JsonUtility.FromJson<ModelDescriptor>(text);
					if (model != null) models.Add(model);
				}
				catch (Exception e)
				{
					Debug.LogWarning("StorageManager >> GetInstalledModels >> bad metadata in " + directory + " >> " + e.Message);
				}
			}
			return models.ToArray();
		}

		public static void SetLastUsedPack(string packId)
		{
			PlayerPrefs.SetString(LAST_USED_PACK_PREF, packId);
		}

		public static void LogMeFolder()
		{
			Debug.Log("StorageManager >> LogMeFolder >> " + CachePath);
			if (!Directory.Exists(CachePath)) return;
			foreach (string entry in Directory.GetFileSystemEntries(CachePath, "*", SearchOption.AllDirectories))
			{
				// Prints each entry relative to the cache root by cutting off the CachePath
				// prefix.
				Debug.Log("StorageManager >> LogMeFolder >> " + entry.Substring(CachePath.Length));
			}
		}
	}
}
