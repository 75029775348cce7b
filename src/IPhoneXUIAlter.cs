using UnityEngine;

#if UNITY_IPHONE
using UnityEngine.iOS;
#endif

public class IPhoneXUIAlter : MonoBehaviour
{
    public RectTransform background;
    public RectTransform buttons;

    public RectTransform offsetPosition;
    public RectTransform helpOffset;

    void Start()
    {
    }
}
