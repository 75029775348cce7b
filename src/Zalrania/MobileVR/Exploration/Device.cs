/*
 * Base input device whose queries all report nothing pressed and zero movement. Subclasses
 * override the queries their hardware supports and set _type in their constructor. IsUsed combines
 * the virtual queries to tell whether the device had any input this frame.
 */
using UnityEngine;

namespace Zalrania.MobileVR.Exploration
{
        public class Device
        {
            public enum TYPE
            {
                NONE,
                MOUSE,
                GAMEPAD,
                TOUCH
            }

            /// <summary>
            /// Stays NONE, the enum's default, unless a subclass constructor sets it.
            /// </summary>
            public TYPE _type;

            /// <summary>
            /// True if start, back or any of fire buttons 0 to 3 is active; for any type except a
            /// mouse, any nonzero axis also counts. With only the base defaults it is always false.
            /// </summary>
            public bool IsUsed()
            {
                if (IsStart() || IsBack())
                    return true;
                for (int i = 0; i < 4; ++i)
                {
                    if (IsFire(i))
                        return true;
                }
                // A mouse is judged on its buttons alone, so pointer movement does not count as
                // use.
                if (_type != TYPE.MOUSE)
                {
                    if (GetX() != 0 || GetY() != 0)
                        return true;
                    if (GetMoveX() != 0 || GetMoveY() != 0)
                        return true;
                    if (GetRotateX() != 0 || GetRotateY() != 0)
                        return true;
                }
                return false;
            }

            public virtual bool IsStart()
            {
                return false;
            }

            public virtual bool IsBack()
            {
                return false;
            }

            public virtual bool IsFirePressed(int index)
            {
                return false;
            }

            public virtual bool IsFire(int index)
            {
                return false;
            }

            public virtual bool IsFireReleased(int index)
            {
                return false;
            }

            public virtual bool IsUpPressed()
            {
                return false;
            }

            public virtual bool IsDownPressed()
            {
                return false;
            }

            public virtual bool IsLeftPressed()
            {
                return false;
            }

            public virtual bool IsRightPressed()
            {
                return false;
            }

            public virtual float GetX()
            {
                return 0f;
            }

            public virtual float GetY()
            {
                return 0f;
            }

            public virtual float GetMoveX()
            {
                return 0f;
            }

            public virtual float GetMoveY()
            {
                return 0f;
            }

            public virtual float GetRotateX()
            {
                return 0f;
            }

            public virtual float GetRotateY()
            {
                return 0f;
            }

            /// <summary>
            /// The two-argument Vector3 constructor leaves z at 0.
            /// </summary>
            public virtual Vector3 GetMouse()
            {
                return new Vector3(0, 0);
            }
        }
}
