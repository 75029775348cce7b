/*
 * Bakes the scene into a cube render texture and shows it as the skybox, with a real-time sky
 * material as the alternative. EnableSkyboxRendering must run first, because it creates the
 * cubemap and the material that samples it. UseSkybox(true) does nothing until that material
 * exists. GenerateCubeMap starts a coroutine that configures the sky material, renders from
 * cubemapCamera into the cubemap with SSAO briefly on, then switches to the baked skybox. A
 * separate working flag is set by Start, Enable and Disable and reported by IsEnabled.
 */
using Zalrania.MobileVR.Play;
using Zalrania.Fetch;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalrania.MobileVR.Exploration
{
    public class CubeRenderer : MonoBehaviour
    {
        public Image fadeImage;
        public Shader ZalraniaCubed;
        public Camera cubemapCamera;
        public AmplifyOcclusionEffect SSAO;
        public Material skyMaterial;
        public Shader skyShader;

        [HideInInspector]
        public ModelData modelDescriptor;
        /// <summary>
        /// Set true in Start and changed only by Enable and Disable. Within this class only
        /// IsEnabled reads it.
        /// </summary>
        bool working;
        [HideInInspector]
        public RenderTexture completeCubemap;
        Material completeSkybox;
        Material previousSkybox;
        float previousNearClipPlane;
        [HideInInspector]
        public Camera cubemapCameraLeft;
        [HideInInspector]
        public Camera cubemapCameraRight;
        private STARTINGMODE startingMode;
        [HideInInspector]
        public Color skyColor1 = Color.white;
        [HideInInspector]
        public Color skyColor2 = Color.blue;
        [HideInInspector]
        public float skyScale = 1f;

        /// <summary>
        /// Getter to the starting mode
        /// </summary>
        public STARTINGMODE StartingMode
        {
            get
            {
                return startingMode;
            }
        }

        public void Start()
        {
            working = true;
        }

        public bool IsEnabled()
        {
            return working;
        }

        public void Enable()
        {
            working = true;
        }

        public void Disable()
        {
            working = false;
        }

        /// <summary>
        /// Sets up skybox
        /// </summary>
        public void EnableSkyboxRendering()
        {
            if (completeCubemap == null)
            {
                // Each face is 1024 pixels with a 16-bit depth buffer. An existing texture is
                // kept, so repeated calls reuse it.
                completeCubemap = new RenderTexture(1024, 1024, 16, RenderTextureFormat.Default);
                completeCubemap.antiAliasing = 4;
                // RenderToCubemap needs a Cube-dimension texture, so this is set before Create.
                completeCubemap.dimension = UnityEngine.Rendering.TextureDimension.Cube;
                completeCubemap.useMipMap = false;
                completeCubemap.autoGenerateMips = false;
                completeCubemap.hideFlags = HideFlags.HideAndDontSave;
                completeCubemap.Create();
            }
            if (completeSkybox == null)
            {
                completeSkybox = new Material(ZalraniaCubed);
                completeSkybox.SetTexture("_Tex", completeCubemap);
            }
        }

        /// <summary>
        /// Applies rendering skybox. False for real-time skybox
        /// </summary>
        public void UseSkybox(bool use = true)
        {
            if (use == true)
            {
                if (completeSkybox != null)
                {
                    // A mask of -1 means every layer. Without stereoscopy only the UI layer is
                    // still drawn live, and the rest is seen through the baked skybox.
                    cubemapCamera.cullingMask = (StereoscopyManager.stereoscopyEnabled ? -1 : LayerMask.GetMask("UI"));
                    RenderSettings.skybox = completeSkybox;
                }
            }
            else if (skyMaterial != null)
            {
                RenderSettings.skybox = skyMaterial;
            }
        }

        public void DisableSkyboxRendering()
        {
            if (cubemapCamera != null)
            {
                cubemapCamera.clearFlags = CameraClearFlags.Skybox;
                cubemapCamera.cullingMask = -1;
            }
        }

        public void GenerateCubeMap()
        {
            StartCoroutine(CubemapCoroutine());
        }

        public IEnumerator CubemapCoroutine()
        {
            SSAO.enabled = true;
            // Yields once so the capture runs after the current frame has finished, with SSAO
            // already enabled.
            yield return new WaitForEndOfFrame();
            RenderSettings.skybox = skyMaterial;
            // These calls write to skyMaterial itself, so the colours and intensity stay on that
            // material after the bake.
            RenderSettings.skybox.SetColor("_ColorB", skyColor2);
            RenderSettings.skybox.SetColor("_ColorT", skyColor1);
            RenderSettings.skybox.SetFloat("_Intensity", skyScale);
            if (cubemapCamera != null)
            {
                cubemapCamera.clearFlags = CameraClearFlags.Skybox;
                // All layers are drawn for the capture. The mask is narrowed again afterwards, the
                // same way UseSkybox narrows it.
                cubemapCamera.cullingMask = -1;
                cubemapCamera.RenderToCubemap(completeCubemap);
                cubemapCamera.targetTexture = null;
                if (!StereoscopyManager.stereoscopyEnabled)
                {
                    cubemapCamera.cullingMask = LayerMask.GetMask("UI");
                }
                cubemapCamera.clearFlags = CameraClearFlags.Skybox;
            }
            SSAO.enabled = false;
            UseSkybox(true);
        }

        /// <summary>
        /// Disables skybox rendering
        /// </summary>
        public void Clear()
        {
            // Only resets the camera's clear flags and culling mask. The render texture, the baked
            // material and RenderSettings.skybox are left unchanged.
            DisableSkyboxRendering();
        }
    }
}
