/*
 * Keeps the header's user name, title, currency total and rank labels in step with
 * UserDataRepository. Each value is polled every frame through UniRx, and only changes are pushed
 * to the UI. Start wires the profile and shop buttons and begins the polling. The first
 * pageChanged event unhooks its handler and calls SetMonitoring once more. Every subscription is
 * tied to this GameObject with AddTo, so it ends when the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;
using System.Linq;

public class HeaderParts : PartsPresenter
{
    [SerializeField]
    Text _titleName;
    [SerializeField]
    Text _userName;
    [SerializeField]
    Text _gem;
    [SerializeField]
    Button _profile;
    [SerializeField]
    Button _openGem;

    [SerializeField]
    TextMeshProUGUI _rankText1;
    [SerializeField]
    TextMeshProUGUI _rankText2;
    [SerializeField]
    TextMeshProUGUI _rankText3;

    void Start()
    {
        UIManager.Instance.pageChanged += OnPageChanged;

        // The Where filter drops profile clicks while UIManager reports that a page change or
        // guard is in progress; the shop button has no such filter.
        _profile.OnClickAsObservable()
                .Where(_ => !UIManager.Instance.isUIChangingOrGuarding)
                .Subscribe(_ => UIManager.Instance.ShowPage(Page.Profile, true))
                .AddTo(gameObject);

        _openGem.OnClickAsObservable()
                .Subscribe(_ => UIManager.Instance.ShowPage(Page.ShopTop))
                .AddTo(gameObject);

        SetMonitoring();
    }

    void OnPageChanged(PagePresenter page)
    {
        // Removing the handler before doing anything else means it runs only for the first page
        // change after Start.
        UIManager.Instance.pageChanged -= OnPageChanged;

        SetMonitoring();
    }

    void SetMonitoring()
    {
        // ObserveEveryValueChanged reads the getter once per frame and emits when the value
        // differs, so the label is rewritten only on a real change.
        this.ObserveEveryValueChanged(_ => UserDataRepository.Instance.common.Name)
            .DistinctUntilChanged()
            .SubscribeToText(_userName)
            .AddTo(gameObject);
        this.ObserveEveryValueChanged(_ => UserDataRepository.Instance.common.GetChangeTitleMonitoring())
            .DistinctUntilChanged()
            .Select(x => UserDataRepository.Instance.common.GetTitleString())
            .Subscribe(x =>
                       {
                           // Resets the best-fit ceiling to the current font size before assigning
                           // the text. Best fit is then enabled only when the title is longer than
                           // 12 characters, so a 13-character title may shrink while a
                           // 12-character one keeps its size.
                           _titleName.resizeTextMaxSize = _titleName.fontSize;
                           _titleName.text = x;
                           _titleName.resizeTextForBestFit = _titleName.text.Length > 12;
                       })
            .AddTo(gameObject);

        // Sums Num over every currency entry whose Type is 21; with no matching entries the sum is
        // 0 and the label shows "0".
        this.ObserveEveryValueChanged(_ => UserDataRepository.Instance.currencies.Where(x => x.Type == 21).Sum(x => x.Num))
            .DistinctUntilChanged()
            .Select(x => x.ToString())
            .SubscribeToText(_gem)
            .AddTo(gameObject);

        // Watches Exp rather than the level itself, looks the level up from master data on each
        // change, and writes the same string to all three rank labels.
        this.ObserveEveryValueChanged(_ => UserDataRepository.Instance.common.Exp)
            .DistinctUntilChanged()
            .Select(x => UserDataRepository.Instance.common.GetUserLevelMaster().Level.ToString())
            .Subscribe(x => _rankText1.text = _rankText2.text = _rankText3.text = x)
            .AddTo(gameObject);
    }
}
