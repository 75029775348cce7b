/*
 * In-world button with hover and selection looks. Hover scales the button up by overScale and
 * shows its outline, and selection recolours its background and can swap its sprite. Awake records
 * the starting scale and colour, and both are restored when hover or selection ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalrania.MobileVR.Exploration
{
	public class InGameButton : MonoBehaviour
	{
		public enum BUTTONS
		{
			Null,
			Menu,
			Reset,
			Help,
			Walk,
			Tour,
			Free
		}

		public BUTTONS button;
		public Image background;
		public GameObject outline;
		public Sprite activeButtonSprite;
		public Sprite unactiveButtonSprite;
		public Color activeButtonColor = new Color(0.2f, 0.6f, 1f, 1f);
		public Color unactiveButtonColor = Color.white;
		public float overScale = 1.15f;
		[HideInInspector]
		public Color previousImageColor = Color.white;
		[HideInInspector]
		public bool buttonSelected;
		[HideInInspector]
		public bool isOver;
		Vector3 normalScale = Vector3.one;

		void Awake()
		{
			normalScale = transform.localScale;
			if (background == null)
				background = GetComponent<Image>();
			if (background != null)
				previousImageColor = background.color;
			if (outline != null)
				outline.SetActive(false);
		}

		public void OnMouseIsOver()
		{
			// Repeated hover calls are ignored, so the scale is applied once rather than
			// compounded (1.15 × 1.15 on a second call).
			if (isOver)
				return;
			isOver = true;
			Debug.Log("InGameButton >> OnMouseIsOver >> " + button);
			// The hover scale is taken from the scale recorded in Awake, not the current one, so
			// leaving hover returns the button exactly.
			transform.localScale = normalScale * overScale;
			if (outline != null)
				outline.SetActive(true);
		}

		public void OnMouseNotOverAnymore()
		{
			if (!isOver)
				return;
			isOver = false;
			transform.localScale = normalScale;
			if (outline != null)
				outline.SetActive(false);
		}

		public void ActivateButton(bool activate)
		{
			Debug.Log("InGameButton >> ActivateButton >> " + button + " >> " + activate);
			buttonSelected = activate;
			// The selected flag is updated even when there is no background to recolour.
			if (background == null)
				return;
			if (activate)
			{
				background.color = activeButtonColor;
				if (activeButtonSprite != null)
					background.sprite = activeButtonSprite;
			}
			else
			{
				// Deselecting restores the colour recorded in Awake.
				background.color = previousImageColor;
				if (unactiveButtonSprite != null)
					background.sprite = unactiveButtonSprite;
			}
		}
	}
}
