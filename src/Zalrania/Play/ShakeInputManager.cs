/*
 * Detects shakes by low-pass filtering the accelerometer each frame and firing onShake when a
 * reading departs far enough from the smoothed value; Awake squares the threshold and seeds the
 * filter.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Zalrania.Play
{
    public class ShakeInputManager : MonoBehaviour
    {
        public class ShakeEvent : UnityEvent { }
        public ShakeEvent onShake = new ShakeEvent();

        private Vector3 _deltaAcceleration;

        private float _shakeDetectionThreshold = 2.0f;
        private float _lowPassFilterFactorShake = 1.0f / 60.0f;
        private Vector3 _lowPassValue = Vector3.zero;

        [SerializeField]
        private GraphicRaycaster graphicRaycaster;
        [SerializeField]
        private EventSystem eventSystem;
        private bool _isActive = true;

        public void Awake()
        {
            // Squared so Update can compare against sqrMagnitude without a root: 2.0 becomes 4.0.
            _shakeDetectionThreshold *= _shakeDetectionThreshold;
            _lowPassValue = Input.acceleration;
        }

        public void Update()
        {
            // Moves the average 1/60 of the way to each new reading, following slow tilt but not
            // sudden jolts.
            _lowPassValue = Vector3.Lerp(_lowPassValue, Input.acceleration, _lowPassFilterFactorShake);
            _deltaAcceleration = Input.acceleration - _lowPassValue;
            if (_deltaAcceleration.sqrMagnitude >= _shakeDetectionThreshold)
            {
                // Fires on every frame the condition holds, so one shake can invoke listeners
                // repeatedly.
                onShake.Invoke();
            }
        }
    }
}
