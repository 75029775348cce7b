/*
 * Freezes the view into a still image once every tracked transform has stayed unchanged for
 * renderingDelay seconds. At that point it renders the camera once into a screen-sized
 * RenderTexture and shows it through rawImage. It also narrows the camera's culling mask to the UI
 * and Default layers. When any tracked transform moves, it hides the image and restores the full
 * mask. renderTextureOnlyScripts are enabled only around that single Render call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalrania.Play {
    public class FrameFreezer : MonoBehaviour {
        [SerializeField] private Camera cameraObject;
        [SerializeField] private RawImage rawImage;
        [SerializeField] private MonoBehaviour[] renderTextureOnlyScripts;
        [SerializeField] private Transform[] trackedTransforms;
        /// <summary>
        /// Seconds of stillness required; at 60 fps this is about 30 unchanged frames.
        /// </summary>
        private const float renderingDelay = 0.5f;

        private RenderTexture renderTexture;
        private bool textureRendered;
        private float renderingTimer;

        public void Start() {
            foreach (var script in renderTextureOnlyScripts) {
                script.enabled = false;
            }
            // The texture is sized to the screen as it is at Start and is not resized afterwards.
            renderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.RGB111110Float);
            renderTexture.name = "CameraRenderTexture";
            renderTexture.antiAliasing = 4;
            renderTexture.useMipMap = false;
            renderTexture.Create();
            textureRendered = false;

            renderingTimer = renderingDelay;
        }

        /// <summary>
        /// The texture is created in Start, so it is released here.
        /// </summary>
        private void OnDestroy() {
            Destroy(renderTexture);
        }

        public void LateUpdate() {
            if (TestUseRender()) {
                // textureRendered makes the freeze render happen once per still period, not every
                // frame.
                if (!textureRendered) {
                    foreach (var script in renderTextureOnlyScripts) {
                        script.enabled = true;
                    }
                    cameraObject.targetTexture = renderTexture;
                    cameraObject.Render();
                    textureRendered = true;
                    foreach (var script in renderTextureOnlyScripts) {
                        script.enabled = false;
                    }
                    // Clearing targetTexture sends the camera's output back to the screen.
                    cameraObject.targetTexture = null;

                    rawImage.texture = renderTexture;
                    rawImage.color = new Color(1, 1, 1, 1);
                    // NameToLayer gives a layer index n, and 1 << n is that layer's bit in the
                    // mask.
                    cameraObject.cullingMask = (1 << LayerMask.NameToLayer("UI")) | (1 << LayerMask.NameToLayer("Default"));
                }
            } else {
                if (textureRendered) {
                    textureRendered = false;
                    rawImage.color = new Color(1, 1, 1, 0);
                    // All bits set, so every layer is drawn again.
                    cameraObject.cullingMask = -1;    // "Everything"
                }
            }

            // This must run after TestUseRender has read the flags, so the next frame sees only
            // new movement.
            foreach (var t in trackedTransforms) {
                t.hasChanged = false;
            }
        }

        private bool TestUseRender() {
            foreach (var t in trackedTransforms) {
                if (t.hasChanged) {
                    // Any movement restarts the full countdown.
                    renderingTimer = renderingDelay;
                    return false;
                }
            }

            renderingTimer -= Time.deltaTime;
            return renderingTimer <= 0;
        }
    }
}
