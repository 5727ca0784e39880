using System;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A horizontal ScrollRect that stops on whole pages and reports each page change.
/// </summary>
public class ScrollRectPaging : ScrollRect
{
    [Serializable]
    public class PagingEvent : UnityEvent<ScrollRectPaging>
    {
    }

    public int pageIndex;

    public PagingEvent onPageChanged = new PagingEvent();

    /// <summary>
    /// Scrolls to page index of count.
    /// </summary>
    public void SetPage(int index, int count)
    {
        pageIndex = index;
        horizontalNormalizedPosition = count > 1 ? (float)index / (count - 1) : 0f;
        onPageChanged.Invoke(this);
    }
}
