using UnityEngine;

public static class GameObjectActiveExtensions
{
    /// <summary>
    /// The object's own active flag, as set by SetActive.
    /// </summary>
    public static bool GetActive(this GameObject gameObject)
    {
        return gameObject.activeSelf;
    }
}
