using UnityEngine;

/// <summary>
/// The coloured shadow behind the Live2D model.
/// </summary>
public class L2DCrossFade : SingletonMonoBehaviour<L2DCrossFade>
{
    [SerializeField]
    private SpriteRenderer _shadow;

    public Color shadowcolor;

    /// <summary>
    /// Shows or hides the shadow in shadowcolor at once, without a fade.
    /// </summary>
    public void CrossFadeDirect(bool isShadow = true)
    {
        _shadow.color = shadowcolor;
        _shadow.enabled = isShadow;
    }
}
