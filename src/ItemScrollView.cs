using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scroll view with one element per entry, copied from a prototype. Each element's components
/// get OnRefreshElement(LayoutElementEx) with the element's index.
/// </summary>
public class ItemScrollView : MonoBehaviour
{
    [SerializeField]
    private LayoutElementEx _elementPrototype;

    protected readonly List<LayoutElementEx> _elements = new List<LayoutElementEx>();

    public virtual void CreateElements(int count)
    {
        foreach (var element in _elements)
        {
            Destroy(element.gameObject);
        }
        _elements.Clear();
        _elementPrototype.gameObject.SetActive(false);
        for (int i = 0; i < count; i++)
        {
            var element = Instantiate(_elementPrototype, _elementPrototype.transform.parent);
            element.name = _elementPrototype.name + i;
            element.index = i;
            element.gameObject.SetActive(true);
            _elements.Add(element);
        }
        RefreshElements();
    }

    public void RefreshElements()
    {
        foreach (var element in _elements)
        {
            element.SendMessage("OnRefreshElement", element);
        }
    }
}
