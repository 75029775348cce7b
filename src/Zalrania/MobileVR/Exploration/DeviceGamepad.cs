/*
 * Maps Device queries onto Unity Input Manager buttons and axes whose names start with Android_,
 * which must be defined in the project's input settings. Each face button has three queries. The
 * Pressed form uses GetButtonDown and is true only on the frame the button goes down, the plain
 * form is true while it is held, and the Released form is true only on the frame it comes up. Fire
 * indices 0 to 3 map to X, Y, A and B, and any other index gives false.
 */
using UnityEngine;

namespace Zalrania.MobileVR.Exploration
{
	public class DeviceGamepad : Device 
	{

		public DeviceGamepad()
		{
			_type = TYPE.GAMEPAD;
		}

		public override bool IsStart()
		{
			return Input.GetButtonDown("Android_Menu");
		}

		/// <summary>
		/// Back is the frame on which Y, fire index 1, goes down.
		/// </summary>
		public override bool IsBack()
		{
			return IsFirePressed(1);
		}

		public override bool IsFirePressed(int index)
		{
			switch(index)
			{
			case 0: return Input.GetButtonDown("Android_X");
			case 1: return Input.GetButtonDown("Android_Y");
			case 2: return Input.GetButtonDown("Android_A");
			case 3: return Input.GetButtonDown("Android_B");
			default:
				return false;
			}
		}

		public override bool IsFire(int index)
		{
			switch(index)
			{
			case 0: return Input.GetButton("Android_X");
			case 1: return Input.GetButton("Android_Y");
			case 2: return Input.GetButton("Android_A");
			case 3: return Input.GetButton("Android_B");
			default:
				return false;
			}
		}

		public override bool IsFireReleased(int index)
		{
			switch(index)
			{
			case 0: return Input.GetButtonUp("Android_X");
			case 1: return Input.GetButtonUp("Android_Y");
			case 2: return Input.GetButtonUp("Android_A");
			case 3: return Input.GetButtonUp("Android_B");
			default:
				return false;
			}
		}

		/// <summary>
		/// Unlike IsFirePressed, these directional queries use GetButton and stay true on every
		/// frame the button is held.
		/// </summary>
		public override bool IsUpPressed()
		{
			return Input.GetButton("Android_Up");
		}

		public override bool IsDownPressed()
		{
			return Input.GetButton("Android_Down");
		}

		public override bool IsLeftPressed()
		{
			return Input.GetButton("Android_Left");
		}

		public override bool IsRightPressed()
		{
			return Input.GetButton("Android_Right");
		}

		/// <summary>
		/// GetX and GetY return the left stick, the same values as GetMoveX and GetMoveY, so IsUsed
		/// checks that stick twice.
		/// </summary>
		public override float GetX()
		{
			return GetMoveX();
		}

		public override float GetY()
		{
			return GetMoveY();
		}

		/// <summary>
		/// Returns the axis as the Input Manager gives it, without the 0.2 cutoff that GetLeftStick
		/// applies.
		/// </summary>
		public override float GetMoveX()
		{
			return Input.GetAxis("Android_LeftStickX");
		}

		public override float GetMoveY()
		{
			return Input.GetAxis("Android_LeftStickY");
		}

		public override float GetRotateX()
		{
			return Input.GetAxis("Android_RightStickX");
		}

		public override float GetRotateY()
		{
			return Input.GetAxis("Android_RightStickY");
		}

		public float GetDPadX()
		{
			return Input.GetAxis("Android_DPadX");
		}

		public float GetDPadY()
		{
			return Input.GetAxis("Android_DPadY");
		}

		public Vector2 GetDPad()
		{
			return new Vector2(GetDPadX(), GetDPadY());
		}

		/// <summary>
		/// The dead zone applies to the combined length. (0.1, 0.15) has length about 0.18 and
		/// returns zero, while (0.15, 0.15) has length about 0.21 and is returned unchanged, not
		/// rescaled.
		/// </summary>
		public Vector2 GetLeftStick()
		{
			Vector2 stick = new Vector2(Input.GetAxis("Android_LeftStickX"), Input.GetAxis("Android_LeftStickY"));
			if(stick.magnitude > 0.2f)
				return stick;
			return Vector2.zero;
		}

		public Vector2 GetRightStick()
		{
			Vector2 stick = new Vector2(Input.GetAxis("Android_RightStickX"), Input.GetAxis("Android_RightStickY"));;
			if(stick.magnitude > 0.2f)
				return stick;
			return Vector2.zero;
		}

		public bool IsLeftStickPressed()
		{
			return Input.GetButtonDown("Android_LeftStick");
		}

		public bool IsLeftStick()
		{
			return Input.GetButton("Android_LeftStick");
		}

		public bool IsLeftStickReleased()
		{
			return Input.GetButtonUp("Android_LeftStick");
		}

		public bool IsRightStickPressed()
		{
			return Input.GetButtonDown("Android_RightStick");
		}

		public bool IsRightStick()
		{
			return Input.GetButton("Android_RightStick");
		}

		public bool IsRightStickReleased()
		{
			return Input.GetButtonUp("Android_RightStick");
		}

		public bool IsLeftBumperPressed()
		{
			return Input.GetButtonDown("Android_L1");
		}

		public bool IsLeftBumper()
		{
			return Input.GetButton("Android_L1");
		}

		public bool IsLeftBumperReleased()
		{
			return Input.GetButtonUp("Android_L1");
		}

		public bool IsRightBumperPressed()
		{
			return Input.GetButtonDown("Android_R1");
		}

		public bool IsRightBumper()
		{
			return Input.GetButton("Android_R1");
		}

		public bool IsRightBumperReleased()
		{
			return Input.GetButtonUp("Android_R1");
		}

		/// <summary>
		/// Triggers are read as axes rather than buttons, so they give a graded value.
		/// </summary>
		public float GetLeftTrigger()
		{
			return Input.GetAxis("Android_L2");
		}

		public float GetRightTrigger()
		{
			return Input.GetAxis("Android_R2");
		}
	}
}
