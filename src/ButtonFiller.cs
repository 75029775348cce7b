/*
 * A UI Graphic that clears its mesh on every rebuild, so it draws nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonFiller : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
