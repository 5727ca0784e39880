using UnityEngine;

/// <summary>
/// An ItemScrollView that shows one element per page; paging wraps around at both ends.
/// </summary>
public class PagingView : ItemScrollView
{
    [SerializeField]
    private ScrollRectPaging _paging;

    public override void CreateElements(int count)
    {
        base.CreateElements(count);
        _paging.SetPage(0, count);
    }

    public void NextPage()
    {
        if (_elements.Count > 0)
        {
            _paging.SetPage((_paging.pageIndex + 1) % _elements.Count, _elements.Count);
        }
    }

    public void PrevPage()
    {
        if (_elements.Count > 0)
        {
            _paging.SetPage((_paging.pageIndex + _elements.Count - 1) % _elements.Count, _elements.Count);
        }
    }
}
