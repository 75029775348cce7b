/*
 * Gives the Text its own copy of its material, then copies the Text's color into that copy's
 * _Color every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdaptTextColor : MonoBehaviour
{
    Text text;

    private void Start()
    {
        text = GetComponent<Text>();
        text.material = new Material(text.material);
        text.material.SetColor("_Color", text.color);
    }

    private void Update()
    {
        text.material.SetColor("_Color", text.color);
    }
}
