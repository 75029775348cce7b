using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zalrania.SharedFetcher.Tools;
using Zalrania.App;

namespace Zalrania.DeepLinker
{

    /// <summary>
    /// State is static so it outlives scene loads and other scenes can read it through
    /// TestDeepLinking.
    /// </summary>
    public class Deeplinker : MonoBehaviour
    {

        #region Public api

        public static UnityEvent onURLSchemeCaught = new UnityEvent();
        public static bool handlingURLScheme { get; private set; }
        public static string toBeFetchedURL { get; private set; }
        public static string modelId { get; private set; }

        #endregion

        /// <summary>
        /// Any pending link is reset whenever an instance starts.
        /// </summary>
        void Start()
        {
            handlingURLScheme = false;
            toBeFetchedURL = string.Empty;
            modelId = string.Empty;
        }

        #region Common Function

        /// <summary>
        /// Called when the App is opened from deep-linking
        /// </summary>
        /// <param name="content">the deep-link URL</param>
        public void SetDeepLinkingURL( string content )
        {
            HandleUrlScheme( content );
        }

        public void HandleUrlScheme( string content )
        {
            Debug.Log("Deeplinker >> HandleUrlScheme >> " + content);
            // An empty URL is ignored.
            if ( content.Length > 0 )
            {
                handlingURLScheme = true;

                // The custom scheme is replaced with https while host, path and query are kept.
                UriBuilder uriBuilder = new UriBuilder( content );
                uriBuilder.Scheme = "https";
                toBeFetchedURL = uriBuilder.Uri.ToString();
                // An empty model id makes TestDeepLinking open the deck scene instead of the play
                // scene.
                modelId = PortalUrlDecoder.ExpressionMID( toBeFetchedURL );

                onURLSchemeCaught.Invoke();
                PlayConductor.LoadPlayScene(toBeFetchedURL);
            }
        }

        #endregion

        /// <summary>
        /// Consumes a pending link once. With a model id it loads the play scene; without one it
        /// loads the deck unless that scene is already active. Returns false when no link is
        /// pending.
        /// </summary>
        public static bool TestDeepLinking()
        {
            if ( !string.IsNullOrEmpty( modelId ) )
            {
                Debug.Log( "Deeplinker << Deeplinker and modelID << " + toBeFetchedURL + " << Open player scene" );
                PlayConductor.LoadPlayScene( toBeFetchedURL );
                toBeFetchedURL = string.Empty;
                modelId = string.Empty;
                handlingURLScheme = false;
                return true;
            }
            else if ( handlingURLScheme )
            {
                Debug.Log( "Deeplinker << Deeplinker, but no modelID << " + toBeFetchedURL + " << Open deck scene" );

				if ( SceneManager.GetActiveScene().name != "Deck" )
				{
					SceneManager.LoadScene( "Deck" );
				}

				toBeFetchedURL = string.Empty;
				handlingURLScheme = false;
				return true;
            }

            return false;
        }

        public static void GetUrlScheme()
        {
        }
    }
}
