using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A vertical list that keeps a fixed set of rows and reuses them while it scrolls: each row shows
/// the entry of its index through IScrollItem.UpdateItem.
/// </summary>
public class InfiniteScrollEx : UIBehaviour
{
    [SerializeField]
    private ScrollRect _scrollRect;

    [SerializeField]
    private GameObject _itemPrototype;

    [SerializeField]
    private int _instantiateItemCount = 9;

    private readonly List<GameObject> _items = new List<GameObject>();
    private int _count;
    private int _firstIndex;

    private void Start()
    {
        _scrollRect.onValueChanged.AddListener(_ => UpdateItems(false));
    }

    public void RefreshItems(int count)
    {
        _count = count;
        if (_items.Count == 0)
        {
            _itemPrototype.SetActive(false);
            for (int i = 0; i < _instantiateItemCount; i++)
            {
                var item = Instantiate(_itemPrototype, transform);
                item.name = _itemPrototype.name + i;
                _items.Add(item);
            }
        }
        UpdateItems(true);
    }

    /// <summary>
    /// Back to the top of the list.
    /// </summary>
    public void ResetNormalizedPosition()
    {
        SetNotmalizedPosition(1f);
    }

    /// <summary>
    /// 1 is the top of the list, 0 the bottom.
    /// </summary>
    public void SetNotmalizedPosition(float position)
    {
        _scrollRect.verticalNormalizedPosition = position;
        UpdateItems(false);
    }

    private void UpdateItems(bool force)
    {
        int hidden = Mathf.Max(0, _count - _items.Count);
        int firstIndex = Mathf.Clamp(Mathf.FloorToInt((1f - _scrollRect.verticalNormalizedPosition) * hidden), 0, hidden);
        if (!force && firstIndex == _firstIndex)
        {
            return;
        }
        _firstIndex = firstIndex;
        for (int i = 0; i < _items.Count; i++)
        {
            int index = firstIndex + i;
            _items[i].SetActive(index < _count);
            if (index >= _count)
            {
                continue;
            }
            foreach (var item in _items[i].GetComponents<IScrollItem>())
            {
                item.UpdateItem(index);
            }
        }
    }
}
