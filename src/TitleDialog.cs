/*
 * Lets the user browse titles in a scroll list, filtered by a before/after flag and sorted by ID
 * or creation time, and shows the names of the two titles being edited. Each time the dialog is
 * shown, the editing pair is seeded from the user's saved before/after IDs and the list is rebuilt
 * with the last tab choices. A tab change rebuilds the filtered, sorted array in the repository's
 * shared displayingTitles and resizes the scroll to match. A per-frame value watch keeps both
 * labels in step with editingTitleIds. Submit and cancel only set the decision.
 */
using UnityEngine;
using System.Linq;
using UniRx;
using UniRx.Triggers;

public class TitleDialog : DialogPresenter, IBackButton
{
    [SerializeField]
    private UnityEngine.UI.Button _submit;

    [SerializeField]
    private UnityEngine.UI.Button _cancel;

    [SerializeField]
    private InfiniteScrollEx _scroll;

    [SerializeField]
    private UI_TabGroup _titleTab;

    [SerializeField]
    private UI_TabGroup _sortTab;

    [SerializeField]
    private UnityEngine.UI.Text _before;

    [SerializeField]
    private UnityEngine.UI.Text _after;

    /// <summary>
    /// Last chosen tab indices, kept so that a change on one tab group reuses the other group's
    /// choice and reopening the dialog restores both.
    /// </summary>
    private int _titleIndexCache = 0;

    private int _sortIndexCache = 0;

    private void Start()
    {
        _submit.OnClickAsObservable()
            .Subscribe(_ => OnSubmit())
            .AddTo(gameObject);
        _cancel.OnClickAsObservable()
            .Subscribe(_ => OnCancel())
            .AddTo(gameObject);
        // Each tab group passes its new index as the first argument; the other index comes from
        // the cache.
        _titleTab.OnTabChanged += (arg1, arg2) => Refresh(arg1, _sortIndexCache);
        _sortTab.OnTabChanged += (arg1, arg2) => Refresh(_titleIndexCache, arg1);

        // Polled every frame and fires when the pair differs from the last one seen. First throws
        // if either ID has no master entry.
        this.ObserveEveryValueChanged(_ => UserDataRepository.Instance.editingTitleIds)
            .Subscribe(x => {
                _before.resizeTextMaxSize = _before.fontSize;
                _before.text = MasterDataRepository.Instance.master.MasterTitles.First(t => t.Id == x.Item1).Title;
                // Best-fit shrinking, capped at the designed font size, is enabled only for names
                // longer than six characters.
                _before.resizeTextForBestFit = _before.text.Length > 6;

                _after.resizeTextMaxSize = _after.fontSize;
                _after.text = MasterDataRepository.Instance.master.MasterTitles.First(t => t.Id == x.Item2).Title;
                _after.resizeTextForBestFit = _after.text.Length > 6;
            })
            .AddTo(gameObject);
    }

    private void Refresh(int titleTabIndex, int sortTabIndex)
    {
            _titleIndexCache = titleTabIndex;
            _sortIndexCache = sortTabIndex;
            // Title tab index 0 selects titles whose flag is 1, and index 1 selects flag 2.
            var beforeAfterFlag = _titleIndexCache + 1;
        {
            var titles = UserDataRepository.Instance.titles
                .Where(x => x.GetTitleMaster().BeforeAfterFlg == beforeAfterFlag);

            // Sort tab 0 orders by title ID; any other index orders by creation time. Both sorts
            // are ascending.
            if (_sortIndexCache == 0)
            {
                UserDataRepository.Instance.displayingTitles = titles
                    .OrderBy(x => x.TitleId)
                    .ToArray();
            }
            else
            {
                UserDataRepository.Instance.displayingTitles = titles
                    .OrderBy(x => x.CreatedAt)
                    .ToArray();
            }

            // The row count is half the title count, rounded up, so 5 titles give CeilToInt(2.5) =
            // 3 rows.
            _scroll.RefreshItems(Mathf.CeilToInt(UserDataRepository.Instance.displayingTitles.Length / 2f));
            _scroll.ResetNormalizedPosition();
        }
    }

    private void OnSubmit()
    {
        _decisionType = DecisionType.Yes;
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        UserDataRepository.Instance.editingTitleIds =
            new Tuple<int, int>(UserDataRepository.Instance.common.BeforeTitleId,
                                UserDataRepository.Instance.common.AfterTitleId);
        Refresh(_titleIndexCache, _sortIndexCache);
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
