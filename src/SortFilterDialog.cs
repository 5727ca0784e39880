/*
 * Edits the sort order and the filter toggles on working copies of the settings held in
 * UserDataRepository. OnShowStart copies the stored sort category and order, plus a DeepCopy of
 * the filter map, into fields, then selects the matching tabs and toggles. Tab and toggle
 * callbacks update only those working fields. A change button writes the sort or the filter fields
 * back to the repository and sets the decision to Yes, while a reset button writes the defaults
 * straight to the repository. SetReceivableData picks the tab that opens first, and the static
 * helpers set and test the default settings for callers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using GameUtil;

/// <summary>
/// Passed to SetReceivableData to choose whether the Sort tab or the Filter tab is shown first.
/// </summary>
public class SortFilterDialogData : ReceivableDataBase
{
    public SortFilterDialog.DisplayType displayType;
}

public class SortFilterDialog : DialogPresenter, IBackButton, IDataReceiver
{
    public enum DisplayType
    {
        Sort,
        Filter,
    }

    /// <summary>
    /// Every filter toggle starts off, and Awake also stores this value as each toggle's
    /// defaultValue.
    /// </summary>
    private const bool DEFAULT_TOGGLE_VALUE = false;

    [SerializeField]
    private UI_TabGroup _ui;
    [SerializeField]
    private UI_TabGroup _category;
    [SerializeField]
    private UI_TabGroup _order;
    [SerializeField]
    private UI_ToggleOneButton[] _element;
    [SerializeField]
    private UI_ToggleOneButton[] _race;
    [SerializeField]
    private UI_ToggleOneButton[] _cost;
    [SerializeField]
    private UI_ToggleOneButton[] _rare;
    [SerializeField]
    private UI_ToggleOneButton[] _gacha;
    [SerializeField]
    private UI_ToggleOneButton[] _level;
    [SerializeField]
    private Button _changeSort;
    [SerializeField]
    private Button _changeFilter;
    [SerializeField]
    private Button _resetSort;
    [SerializeField]
    private Button _resetFilter;

    /// <summary>
    /// Built in Awake; maps each filter category to its toggle array, and a toggle's position in
    /// that array is its key in _displayFilter.
    /// </summary>
    private Dictionary<FilterCategory, UI_ToggleOneButton[]> _filterlist;
    private DisplayType _displayType;
    private SortCategory _displaySortCategory;
    private OrderCategory _displayOrderCategory;
    /// <summary>
    /// Working filter state as category, then toggle index, then whether it is on. An index missing
    /// from the map counts as off in both DisplayFilter and IsFilterDefault.
    /// </summary>
    private Dictionary<FilterCategory, Dictionary<int, bool>> _displayFilter;

    private void Awake()
    {
        _filterlist = new Dictionary<FilterCategory, UI_ToggleOneButton[]>();
        _filterlist.Add(FilterCategory.Element, _element);
        _filterlist.Add(FilterCategory.Race, _race);
        _filterlist.Add(FilterCategory.Cost, _cost);
        _filterlist.Add(FilterCategory.Rarity, _rare);
        _filterlist.Add(FilterCategory.Level, _level);

        // フィルター
        foreach (var filter in _filterlist)
        {
            FilterCategory filterCache = filter.Key;

            for (int i = 0; i < filter.Value.Length; i++)
            {
                // iCache gives each callback its own index; without it every callback would see
                // the final value of the shared loop variable i.
                int iCache = i;
                bool defaultCache = DEFAULT_TOGGLE_VALUE;
                filter.Value[i].defaultValue = defaultCache;
                filter.Value[i].ChangeToggle(defaultCache, false);
                // Creates the category and index entries on first use and then stores the value;
                // for example, turning on Race toggle 2 with an empty map gives {Race: {2: true}}.
                filter.Value[i].OnToggleChanged = (arg0) => {
                    if (!_displayFilter.ContainsKey(filterCache))
                    {
                        _displayFilter.Add(filterCache, new Dictionary<int, bool>());
                    }
                    if (!_displayFilter[filterCache].ContainsKey(iCache))
                    {
                        _displayFilter[filterCache].Add(iCache, false);
                    }
                    _displayFilter[filterCache][iCache] = arg0;
                };
            }
        }
    }

    // 初期化
    private void Start()
    {
        // The tab index is cast to DisplayType, so tab 0 is Sort and tab 1 is Filter.
        _ui.OnTabChanged += (arg1, arg2) =>
        {
            OnUITabChanged(arg1);
        };

        _changeSort.OnClickAsObservable().Subscribe(_ =>
        {
            Change(DisplayType.Sort);
        }).AddTo(this.gameObject);

        _changeFilter.OnClickAsObservable().Subscribe(_ =>
        {
            Change(DisplayType.Filter);
        }).AddTo(this.gameObject);

        _resetSort.OnClickAsObservable().Subscribe(_ =>
        {
            Reset(DisplayType.Sort);
        }).AddTo(this.gameObject);

        _resetFilter.OnClickAsObservable().Subscribe(_ =>
        {
            Reset(DisplayType.Filter);
        }).AddTo(this.gameObject);

        // Each sort tab group passes its new index together with the other group's current index,
        // so both working fields stay in step.
        _category.OnTabChanged += (arg1, arg2) =>
        {
            OnSortTabChanged(arg1, _order.index);
        };

        _order.OnTabChanged += (arg1, arg2) =>
        {
            OnSortTabChanged(_category.index, arg1);
        };
    }

    // 表示切換え
    private void Change(DisplayType displayType)
    {
        // Commits only the named part: Sort writes the category and the order, and Filter stores
        // the working dictionary object in the repository.
        switch (displayType)
        {
            case DisplayType.Sort:
                SingletonMonoBehaviour<UserDataRepository>.Instance.displaySortCategory = _displaySortCategory;
                SingletonMonoBehaviour<UserDataRepository>.Instance.displayOrderCategory = _displayOrderCategory;
                break;
            case DisplayType.Filter:
                SingletonMonoBehaviour<UserDataRepository>.Instance.displayFilter = _displayFilter;
                break;
        }

        // Within this class Change and Reset both set Yes, and only OnCancel sets No.
        _decisionType = DecisionType.Yes;
    }

    // リセット
    private void Reset(DisplayType displayType)
    {
        // Unlike Change, this writes the defaults to the repository directly and leaves the
        // working fields and the on-screen tabs and toggles unchanged.
        switch (displayType)
        {
            case DisplayType.Sort:
                SetSortDefault();
                break;
            case DisplayType.Filter:
                SetFilterDefault();
                break;
        }

        _decisionType = DecisionType.Yes;
    }

    // キャンセル
    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    // タブ切り替え
    private void OnUITabChanged(int index)
    {
        // Enum.ToObject does no range check, so an index above 1 gives a DisplayType value with no
        // name.
        _displayType = (DisplayType)Enum.ToObject(typeof(DisplayType), index);
    }

    // タブ切り替え（ソート）
    private void OnSortTabChanged(int category, int order)
    {
        _displaySortCategory = (SortCategory)Enum.ToObject(typeof(SortCategory), category);
        _displayOrderCategory = (OrderCategory)Enum.ToObject(typeof(OrderCategory), order);
    }

    // 並べ替え
    private void DisplaySort()
    {
        // Moves both tab groups to the working values, then reads their indices back so the fields
        // match what the tabs show.
        _category.Change((int)_displaySortCategory);
        _order.Change((int)_displayOrderCategory);
        OnSortTabChanged(_category.index, _order.index);
    }

    // 絞込み
    private void DisplayFilter()
    {
        foreach (var filter in _filterlist)
        {
            for (int i = 0; i < filter.Value.Length; i++)
            {
                // A toggle is shown on only when its category and index both exist and hold true.
                bool isToggle = false;
                if (_displayFilter.ContainsKey(filter.Key))
                {
                    if (_displayFilter[filter.Key].ContainsKey(i))
                    {
                        if (_displayFilter[filter.Key][i])
                        {
                            isToggle = true;
                        }
                    }
                }
                filter.Value[i].ChangeToggle(isToggle, false);
            }
        }
    }

    // 表示開始
    protected override void OnShowStart()
    {
        base.OnShowStart();
        _displaySortCategory = SingletonMonoBehaviour<UserDataRepository>.Instance.displaySortCategory;
        _displayOrderCategory = SingletonMonoBehaviour<UserDataRepository>.Instance.displayOrderCategory;
        // The toggle callbacks edit only this working map, so the stored filter stays as it was
        // until Change(Filter) runs.
        _displayFilter = SingletonMonoBehaviour<UserDataRepository>.Instance.displayFilter.DeepCopy();

        // Selects the tab held in _displayType, which was set by SetReceivableData or by the last
        // tab change.
        _ui.Change((int)_displayType);
        DisplaySort();
        DisplayFilter();
    }

    // UI前後
    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _displayType = (data as SortFilterDialogData).displayType;
        // Also sets the tab group's defaultIndex, in addition to the field that OnShowStart
        // selects.
        _ui.defaultIndex = (int)_displayType;
    }

    public static void SetSortDefault()
    {
        SingletonMonoBehaviour<UserDataRepository>.Instance.displaySortCategory = SortCategory.Element;
        SingletonMonoBehaviour<UserDataRepository>.Instance.displayOrderCategory = OrderCategory.Asc;
    }

    /// <summary>
    /// True only for the pair that SetSortDefault writes: Element with Asc.
    /// </summary>
    public static bool IsSortDefault()
    {
        return (SingletonMonoBehaviour<UserDataRepository>.Instance.displaySortCategory == SortCategory.Element && SingletonMonoBehaviour<UserDataRepository>.Instance.displayOrderCategory == OrderCategory.Asc);
    }

    public static void SetFilterDefault()
    {
        // An empty map counts as default, because DisplayFilter and IsFilterDefault treat missing
        // entries as off.
        SingletonMonoBehaviour<UserDataRepository>.Instance.displayFilter.Clear();
    }

    public static bool IsFilterDefault()
    {
        // True when every stored toggle is false, which includes an empty map or an empty
        // category; for example, {Cost: {0: false}} is default and {Cost: {0: true}} is not.
        return SingletonMonoBehaviour<UserDataRepository>.Instance.displayFilter.All(x => x.Value.All(t => t.Value == false)) == true;
    }
}
