/// <summary>
/// Texture size; its name fills the "{0}" in a texture path, UnSpecified leaves the path as it is.
/// </summary>
public enum ImageSize
{
    UnSpecified,
    S,
    M,
    L,
}
