/*
 * Runs the password prompt across three screens. PasswordRequired resets the ask screen, caches
 * the EventSystem, and then opens the keyboard through OnAntechamberBtn. OnConfirmPasswordBtn
 * hands non-empty input to onConfirmPassword, after which DisplayWrongPassword or
 * DisplaySuccessPassword shows the outcome. The success screen hides itself after two seconds in
 * Update and raises onSuccessScreenTimeout.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Zalrania.Fetch.UI
{
	public class PasswordManagerUI : MonoBehaviour
	{
		// Events
		public class ConfirmPasswordEvent : UnityEvent<string> { }
		/// <summary>
		/// Carries the typed password text to its listeners.
		/// </summary>
		public ConfirmPasswordEvent onConfirmPassword = new ConfirmPasswordEvent();
		public UnityEvent onSuccessScreenTimeout = new UnityEvent();

		// Elements
		public GameObject m_antechamberScreen;
		public GameObject m_askScreen;
		public GameObject m_successScreen;
		public InputField m_passwordInput;
		public GameObject m_wrongPasswordText;

		// Internal
		private float successTimer;
		private EventSystem currentSystem;

		private TouchScreenKeyboard keyboard;

		private void Update()
		{
			if (m_successScreen.activeSelf)
			{
				successTimer += Time.deltaTime;

				// successTimer is reset only in PasswordRequired, so the success screen gets its
				// full two seconds only if that call comes before each showing.
				if (successTimer >= 2)
				{
					Debug.Log("PasswordManagerUI >> Remove Success password screen");
					onSuccessScreenTimeout.Invoke();
					m_successScreen.SetActive(false);
				}
			}
		}

		public void PasswordRequired()
		{
			m_askScreen.SetActive(true);
			m_successScreen.SetActive(false);
			m_passwordInput.text = string.Empty;
			successTimer = 0f;
			m_wrongPasswordText.SetActive(false);

			// OnAntechamberBtn and DisplayWrongPassword select through currentSystem, so this call
			// must come before either of them.
			if (currentSystem == null)
			{
				currentSystem = GameObject.FindObjectOfType<EventSystem>();
			}

			OnAntechamberBtn();
		}

		public void OnAntechamberBtn()
		{
			m_antechamberScreen.SetActive(false);
			m_askScreen.SetActive(true);
			TouchScreenKeyboard.hideInput = true;
			// Opens a secure, single-line keyboard with autocorrection off; hideInput hides the
			// native text field shown above it.
			keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.Default, false, false, true);
			Debug.Log("PasswordManagerUI >> OnAntechamberBtn >> " + keyboard);

			currentSystem.SetSelectedGameObject(m_passwordInput.gameObject);
			// A synthetic click activates the InputField so that keyboard text goes into it.
			m_passwordInput.OnPointerClick(new PointerEventData(EventSystem.current));


		}


		public void OnConfirmPasswordBtn()
		{
			Debug.Log("PasswordManagerUI >> OnConfirmPassword");

			// Empty input is ignored, and the keyboard stays open.
			if (m_passwordInput.text != string.Empty)
			{
				if (keyboard != null) keyboard.active = false;
				onConfirmPassword.Invoke(m_passwordInput.text);
			}
		}

		public void DisplayWrongPassword()
		{
			m_antechamberScreen.SetActive(false);
			m_askScreen.SetActive(true);
			m_successScreen.SetActive(false);
			m_wrongPasswordText.SetActive(true);
			TouchScreenKeyboard.hideInput = true;
			keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.Default, false, false, true);

			currentSystem.SetSelectedGameObject(m_passwordInput.gameObject);
			m_passwordInput.OnPointerClick(new PointerEventData(EventSystem.current));
		}

		public void DisplaySuccessPassword()
		{
			Debug.Log("PasswordManagerUI >> DisplaySuccessPassword");
			m_antechamberScreen.SetActive(false);
			m_askScreen.SetActive(false);
			m_successScreen.SetActive(true);
		}

		public void DiscardPassword()
		{
			if (keyboard != null)
			{
				keyboard.active = false;
			}
		}
	}
}
