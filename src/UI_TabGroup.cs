using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// Tabs of which one is selected; a tap on a tab selects it and reports OnTabChanged. A group that
/// is not shown (its event root hidden, say) selects the tab silently.
/// </summary>
public class UI_TabGroup : MonoBehaviour
{
    [SerializeField]
    private UI_Tab[] _tabs;

    /// <summary>
    /// The tab selected when the group starts.
    /// </summary>
    public int defaultIndex;

    public Action<int, UI_Tab> OnTabChanged;

    public int index { get; private set; }

    private void Awake()
    {
        index = defaultIndex;
        for (int i = 0; i < _tabs.Length; i++)
        {
            int tabIndex = i;
            _tabs[i].GetComponent<Button>().OnClickAsObservable().Subscribe(_ => Change(tabIndex)).AddTo(gameObject);
            _tabs[i].SetOn(i == index);
        }
    }

    public void Change(int index)
    {
        this.index = index;
        for (int i = 0; i < _tabs.Length; i++)
        {
            _tabs[i].SetOn(i == index);
        }
        if (OnTabChanged != null && isActiveAndEnabled)
        {
            OnTabChanged(index, _tabs[index]);
        }
    }
}
