using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI graphic that draws a texture on a deformed quad.
/// </summary>
public class UI_GraphicDeform : MaskableGraphic
{
    public Texture texture;
}
