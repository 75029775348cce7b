// Stand-in for the native share-sheet plug-in (no OS share sheet): logs what would be shared and keeps it for tests.
using System.Collections.Generic;
using UnityEngine;

public class NativeSharing : MonoBehaviour
{
	public static readonly List<string> shared = new List<string>();
	public static string lastShared;

	public void Share(string text, string filePath, string url, string subject)
	{
		lastShared = "text=" + text + " | file=" + filePath + " | url=" + url + " | subject=" + subject;
		shared.Add(lastShared);
		Debug.Log("NativeSharing >> Share >> " + lastShared);
	}
}
