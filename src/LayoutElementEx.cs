using UnityEngine;

/// <summary>
/// An element of an ItemScrollView or PagingView; index is the entry it shows.
/// </summary>
public class LayoutElementEx : MonoBehaviour
{
    public int index;
}
