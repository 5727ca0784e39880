/*
 * Button that swaps its image to a shared glow material while pressed and clears it on release,
 * exit or click. On click it also plays a sound effect, once the sound player is initialised. Two
 * public helpers clear or test the image's material.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_Button : Button
{

    private static Material _highlightedMaterialCache;
    /// <summary>
    /// Created lazily on first press, shared by every instance, and tinted grey at 0.65 per
    /// channel.
    /// </summary>
    private static Material _highlightedMaterial
    {
        get
        {
            if (_highlightedMaterialCache == null)
            {
                _highlightedMaterialCache = new Material(Shader.Find("Custom/UI/Glow"));
                _highlightedMaterialCache.color = new Color(0.65f,0.65f,0.65f);
            }
            return _highlightedMaterialCache;
        }
    }

    private void SetHighlighted(bool enable)
    {
        if (image != null)
        {
            // Assigning null makes the Image fall back to its default material.
            image.material = enable ? _highlightedMaterial : null;
        }  
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        SetHighlighted(false);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        SetHighlighted(true);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        SetHighlighted(false);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        SetHighlighted(false);

        if (Assets.CRISoundPlayer.Instance.isInit)
        {
            Assets.CRISoundPlayer.Instance.PlaySe("SE_01");
        }
    }

    public void ClrHiLight()
    {
        if (image != null )
        {
            image.material = null;
        }
    }
    public bool ChkHiLight()
    {
        // Returns true whenever any non-default material is set, not only the glow one.
        if ((image != null) && (image.material != image.defaultMaterial))
        {
            return true;
        }
        return false;
    }
}
