/*
 * Tracks which world-space VR button lies under a reticle each frame and turns a tap or a short
 * pad press into one of several UnityEvents. Update projects the reticle to screen space, raycasts
 * the canvas, highlights the first hit on the VRUI layer and stores its value in buttonVal.
 * CheckButton is wired in Start to both inputs and reads that stored value, so the action depends
 * on what was hovered during the last Update. The field previous keeps the last highlighted button
 * so its outline can be removed when focus moves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zalrania.MobileVR.Exploration;
using UnityEngine.EventSystems;
using Zalrania.Play;
using UnityEngine.Events;

//manages all 3d in-game buttons
public class CameraRaycastManager : MonoBehaviour {

    public GraphicRaycaster raycaster;
    public TouchInputManager touchEvents;
    public InputManager padEvents;
    public Transform reticle;

    private Camera m_camera;
    PointerEventData pointerEvent;
    List<RaycastResult> results;
    InGameButton button;
    InGameButton previous;
    InGameButton.BUTTONS buttonVal;
    /// <summary>
    /// Static, so all instances share it and other classes can read it without a reference; true
    /// while the reticle rests on a VRUI button.
    /// </summary>
    [HideInInspector]
    public static bool isOnVrButton = false;

    #region events

    //declaration des actions
    public UnityEvent onVrFree = new UnityEvent();
    public UnityEvent onVrTour = new UnityEvent();
    public UnityEvent onVrWalk = new UnityEvent();
    public UnityEvent onVrReset = new UnityEvent();
    public UnityEvent onVrHelp = new UnityEvent();
    public UnityEvent onVrClay = new UnityEvent();

    #endregion

    // Use this for initialization
    void Start ()
    {
        touchEvents.onSingleFingerTap.AddListener(CheckButton);
        padEvents.ShortPressEvent.AddListener(CheckPadButton);

        m_camera = this.gameObject.GetComponent<Camera>();
        results = new List<RaycastResult>();
    }
	
	// Update is called once per frame
	void Update ()
    {
        //Set up the new Pointer Event
        pointerEvent = new PointerEventData(EventSystem.current);
        
        // Uses Camera.main, not m_camera, to turn the reticle's world position into the screen
        // point the canvas raycast needs.
        pointerEvent.position = Camera.main.WorldToScreenPoint(reticle.position);

        //Raycast using the Graphics Raycaster and the reticle screen position
        results.Clear();
        raycaster.Raycast(pointerEvent, results);

        //If the ray hit anything on the canvas
        if (results.Count != 0)
        {
            //get first hit from VRUI layer
            int i = 0;
            // Other canvas elements can come first. Layers [UI, VRUI, VRUI] give i = 1, and no
            // VRUI hit leaves i equal to Count.
            while (i < results.Count && results[i].gameObject.layer != LayerMask.NameToLayer("VRUI"))
            {
                i++;
            }

            if(i < results.Count)
            {
                button = results[i].gameObject.GetComponent<InGameButton>();
                buttonVal = button.button;

                button.OnMouseIsOver();
                isOnVrButton = true;
                // The old outline is cleared here only when focus jumps straight to a different
                // button.
                if (button != previous && previous != null)
                {
                    previous.OnMouseNotOverAnymore();
                }
                previous = button;
            }
            else if(previous != null)
            {
                // The canvas was hit but not on a VRUI element, so the outline and stored value
                // are cleared and a tap does nothing.
                previous.OnMouseNotOverAnymore();
                buttonVal = InGameButton.BUTTONS.Null;
                isOnVrButton = false;
            }
        }
        //if no results are returned but user was pointing at a VR button,
        //remove previous button pointing outline
        else if(isOnVrButton)
        {
            // Nothing was hit. The last hovered button is un-highlighted; isOnVrButton being true
            // means button was assigned.
            button.OnMouseNotOverAnymore();
            buttonVal = InGameButton.BUTTONS.Null;
            isOnVrButton = false;
        }
    }

    void CheckPadButton()
    {
        // CheckButton never reads its position argument, so a zero vector is enough.
        CheckButton(Vector3.zero);
    }

    void CheckButton(Vector3 touched)
    {
        // Null means nothing is hovered. Menu, Reset and Help fire their own events, and every
        // other value goes to SwitchMode.
        if(buttonVal != InGameButton.BUTTONS.Null)
        {
            if(buttonVal == InGameButton.BUTTONS.Menu)
            {
                onVrClay.Invoke();
            }
            else if (buttonVal == InGameButton.BUTTONS.Reset)
            {
                onVrReset.Invoke();
            }
            else if (buttonVal == InGameButton.BUTTONS.Help)
            {
                onVrHelp.Invoke();
            }
            else
            {
                SwitchMode(buttonVal);
            }
        }
    
    }

    public void SwitchMode(InGameButton.BUTTONS mode)
    {
        if (mode == InGameButton.BUTTONS.Walk)
        {
            onVrWalk.Invoke();
        }
        else if (mode == InGameButton.BUTTONS.Tour)
        {
            onVrTour.Invoke();
        }
        else if (mode == InGameButton.BUTTONS.Free)
        {
            onVrFree.Invoke();
        }
        // The highlight is dropped after every call, even when mode matches none of the three
        // cases.
        button.OnMouseNotOverAnymore();
        return;
    }

}
