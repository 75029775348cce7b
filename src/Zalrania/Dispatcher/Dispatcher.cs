/*
 * Sets the request headers and version values that FetchManager sends, then, on the first frames,
 * reads the deep-link URL scheme and picks the starting scene. Every branch loads the Scan scene,
 * including a failure to list installed models from storage; only the logged message differs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

using Zalrania.SharedFetcher.Tools;
using Zalrania.SharedFetcher.Descriptors;

// import modules
using Zalrania.App;
using Zalrania.DeepLinker;


namespace Zalrania.Dispatcher
{
	public class Dispatcher : MonoBehaviour
	{


		void Awake()
		{
			// These run in Awake so the static values are in place before any Start method in the
			// scene can issue a request.
			FetchManager.requestTokenName = "x-mobile-token";
			FetchManager.requestTokenValue = "YOUR_MOBILE_TOKEN";
			FetchManager.requestVersionIdentifier = DeviceInfo.Version;
			FetchManager.packVersionCompatibility = DeviceInfo.AppPackVersion;

		}

		// Use this for initialization
		void Start()
		{

			StartCoroutine(DispatchCoroutine());

		}

		IEnumerator DispatchCoroutine()
		{

			yield return null;

			Deeplinker.GetUrlScheme();

			yield return null;

			try
			{
				if (StorageManager.GetInstalledModels().Length > 0)
				{
					Debug.Log("Dispatcher << Models << Open deck scene");
					SceneManager.LoadScene("Scan");
				}
				else
				{
					Debug.Log("Dispatcher << No models << Open scan scene");
					SceneManager.LoadScene("Scan");
				}
			}
			catch
			{
				Debug.LogError("Dispatcher << No storage access << Open scan");
				SceneManager.LoadScene("Scan");
			}

		}
	}
}
