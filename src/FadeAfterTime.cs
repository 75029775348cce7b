/*
 * While the image's GameObject is active, this counts time. During the last fadeDuration seconds
 * of totalDuration it fades the image and alertText to transparent. It then restores both colors,
 * resets both timers and deactivates the image, so the next activation starts fresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeAfterTime : MonoBehaviour
{

    public float totalDuration;
    public float fadeDuration;

    public Text alertText;

    private float timer;

    public Image image;
    private Color baseImageColor;
    private float lerpTimer;

    public static float currentFadeAlpha;

    void Start()
    {
        baseImageColor = image.color;
    }


    void Update()
    {
        if (!image.gameObject.activeSelf)
            return;
        
        timer += Time.deltaTime;

        // This is read before this frame's fade step, so other code sees the alpha left by the
        // previous frame.
        currentFadeAlpha = image.color.a;

        // With totalDuration 5 and fadeDuration 1, fading starts once timer reaches 4. lerpTimer
        // grows by deltaTime/fadeDuration, so it reaches 1 about one second later.
        if (timer >= totalDuration - fadeDuration)
        {
            lerpTimer += Time.deltaTime / fadeDuration;

            image.color = Color.Lerp(baseImageColor, new Color(baseImageColor.r, baseImageColor.g, baseImageColor.b, 0.0f), lerpTimer);
            alertText.color = Color.Lerp(Color.white, new Color(1, 1, 1, 0.0f), lerpTimer);
        }

        if (lerpTimer >= 1.0f)
        {
            timer = 0;
            lerpTimer = 0;

            image.color = baseImageColor;
            alertText.color = Color.white;
            image.gameObject.SetActive(false);
        }
    }
}
