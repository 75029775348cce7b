/*
 * Each frame gives this object the main camera's yaw, with pitch and roll set to zero.
 */
using UnityEngine;

namespace Zalrania.MobileVR.Exploration
{
    public class FollowCameraRotation : MonoBehaviour
    {
        public Motion motion;

        void Update()
        {
            transform.eulerAngles = new Vector3(0, Camera.main.transform.eulerAngles.y, 0);
        }
    }
}
