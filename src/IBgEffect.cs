/// <summary>
/// A page that sets the background colour while it is shown.
/// </summary>
public interface IBgEffect
{
    BgEffectParts.ColorCategory GetBgColor();
}
