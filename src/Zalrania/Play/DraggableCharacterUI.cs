using UnityEngine;
using UnityEngine.EventSystems;

namespace Zalrania.Play
{
    /// <summary>
    ///  Drag / Drop UI system for humanoid character
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasGroup))]
    public class DraggableCharacterUI : MonoBehaviour
    {
        public CanvasGroup dropShadow;
        public PlayManagerUI playManagerUI;

        private CanvasGroup canvasGroup;
        EventTrigger eventTrigger;

        // Use this for initialization
        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            eventTrigger = GetComponent<EventTrigger>();
        }

        private void Update()
        {
            // Alpha doubles as the drag state: OnBeginDrag sets 1 and OnEndDrag sets 0, so 0.5
            // separates the two.
            if (canvasGroup.alpha > 0.5f)
            {
                transform.position = Input.mousePosition;
                // Drops once no finger touches the screen and the left mouse button is up.
                if(Input.touchCount == 0 && !Input.GetMouseButton(0))
                {
                    playManagerUI.OnWalkDrop();
                }
            }
        }

        /// <summary>
        /// Automatically called by event trigger
        /// </summary>
        public void OnBeginDrag()
        {
            canvasGroup.alpha = 1;
        }

        /// <summary>
        /// Automatically called by event trigger
        /// </summary>
        public void OnEndDrag()
        {
            canvasGroup.alpha = 0;
        }
    }
}
