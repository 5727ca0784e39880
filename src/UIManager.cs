/*
 * Keeps a stack of pages and a stack of dialogs, shows and hides them, and works out what the back
 * action should do. Page changes run as coroutines. Each one calls the presenters' OnPreShow,
 * OnHideAwake and OnShowAwake hooks through SafeCallEnumerator, which shows a loading indicator,
 * turns an error into an error dialog, and can send the player back to the title scene. While a
 * change runs, _isPageChanging is set and the old top page is guarded, and HidePageTask does
 * nothing while it is set. Dialogs are pushed and popped synchronously. After every change
 * SetBackEvent rebuilds onBacked from the new top dialog or page, and isUIChangingOrGuarding lets
 * callers tell when input should be ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Const;
using UniRx;
using Battle;

/// <summary>
/// ページおよびダイアログの表示を管理する
/// </summary>
public class UIManager : SingletonMonoBehaviour<UIManager>
{
    /// <summary>
    /// SetBackEvent rebuilds this after every change, and it is null when neither the top dialog
    /// nor a stacked page handles back.
    /// </summary>
    public System.Action onBacked { get; private set; }
    /// <summary>
    /// Set to true only when the top dialog implements IBackButton.
    /// </summary>
    public bool isDialogBackEnable { get; private set; }

    /// <summary>
    /// Called with the new top page after a page change that succeeds.
    /// </summary>
    public System.Action<PagePresenter> pageChanged;

    /// <summary>
    /// Start shows this page once, without stacking.
    /// </summary>
    [SerializeField] private Page _defaultPage = Page.Home;

    private bool _isInitialized;
    private bool _isPageChanging;
    private bool _isDialogChanging;
    private List<PagePresenter> _displayPages = new List<PagePresenter>();
    private List<DialogPresenter> _displayDialogs = new List<DialogPresenter>();
    /// <summary>
    /// Holds the last SafeCallEnumerator result, and every await on it is followed at once by a
    /// check, because the page tasks share this field.
    /// </summary>
    private bool _flg;
    private string prevScene = string.Empty;

    /// <summary>
    /// The getter returns true before the first page is shown and during any change. Otherwise the
    /// top dialog decides, if there is one, and only then the top page. For example, a shown dialog
    /// that is not guarding gives false even when the page under it is guarding.
    /// </summary>
    public bool isUIChangingOrGuarding
    {
        get
        {
            if (!_isInitialized || _isPageChanging || _isDialogChanging)
            {
                return true;
            }

            if (_displayDialogs.LastOrDefault() != null)
            { return _displayDialogs.LastOrDefault().displayState != DisplayState.Show || _displayDialogs.LastOrDefault().isGuarding; }

            if (_displayPages.LastOrDefault() != null)
            { return _displayPages.LastOrDefault().displayState != DisplayState.Show || _displayPages.LastOrDefault().isGuarding; }
            return false;
        }
    }

    private void SafeCallPageChanged()
    {
        if (pageChanged != null && _displayPages.LastOrDefault() != null)
        {
            pageChanged(_displayPages.LastOrDefault());
        }
    }

    // Backした続きの処理を登録する
    private void SetBackEvent()
    {
        onBacked = null;
        isDialogBackEnable = false;

        if (_displayDialogs.LastOrDefault() is IBackButton)
        {
            // The lambda reads the top dialog when it is invoked, not when it is created.
            onBacked = () =>
            {
                (_displayDialogs.LastOrDefault() as IBackButton).OnBack();
            };
            isDialogBackEnable = true;
        }
        else if (_displayDialogs.Count == 0 && _displayPages.Count >= 2 && _displayPages.LastOrDefault() is IBackButton)
        {
            onBacked = () =>
            {
                (_displayPages.LastOrDefault() as IBackButton).OnBack();
            };
        }
    }

    // データを表示先に渡す
    private void SetReceivableData(
        PresenterBase next, ReceivableDataBase data)
    {
        // Presenters that do not implement IDataReceiver never receive the data.
        if (next is IDataReceiver)
        {
            (next as IDataReceiver).SetReceivableData(data);
        }
    }

    // エラー時はコールバックにfalseを返して途中離脱、キャンセルの場合もfalse、完了したらtrue
    private IEnumerator SafeCallEnumerator(IEnumerator enumerator, System.Action<bool> callback)
    {
        System.Exception ex = null;

        // The loading indicator stays up until the hook enumerator ends, and StartAsCoroutine
        // passes any error to ex so it is not thrown.
        using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
        {
            yield return enumerator
                .ToObservable()
                .StartAsCoroutine(obj =>
                {
                    ex = obj;
                });
        }
        if (ex != null)
        {
            // The error code comes from a substring of the message. For example, a message that
            // contains "998" gives 998, and any other message gives 0.
            int errorCode = 0;
            if (ex.Message.Contains("998"))
            {
                errorCode = 998;
            }
            else if (ex.Message.Contains("999"))
            {
                errorCode = 999;
            }

            var dialog = ShowDialog(Dialog.Single, new SingleDialogData() { text = ex.Message, errorCode = errorCode }, false);
            yield return dialog.WaitForDecide();
            HideDialog();

            // After the error dialog is closed, a ReturnTitleException or code 998 or 999 loads
            // the Title scene, and the callback still receives false.
            if (ex is ObservableClient.ReturnTitleException || errorCode == 998 || errorCode == 999)
            {
                SceneManager.LoadScene(Scene.Title.ToString());
            }

            callback(false);
        }
        else
        {
            callback(true);
        }
    }

    private IEnumerator Start()
    {
        // Waits one frame before showing the default page, and the page is shown without stacking,
        // so it becomes the only entry.
        yield return null;
        ShowPage(_defaultPage, false, null);
        _isInitialized = true;
    }

    /// <summary>
    /// The lookup path depends on the scene. In a scene whose name contains "Home", Page.Home
    /// resolves to PageUI/HomePage under PageUICanvas, and in any other scene to HomePage under
    /// PageUI.
    /// </summary>
    private PagePresenter FindPageComponent(Page page)
    {
        if (SceneManager.GetActiveScene().name.Contains(Scene.Home.ToString()))
        {
            return GameObject.Find("PageUICanvas").transform.Find(string.Format("PageUI/{0}Page", page.ToString())).GetComponent<PagePresenter>();
        }
        else
        {
            return GameObject.Find("PageUI").transform.Find(string.Format("{0}Page", page.ToString())).GetComponent<PagePresenter>();
        }
    }

    // ページを表示する
    private IEnumerator ShowPageTask(Page page, bool isAdditive, ReceivableDataBase data)
    {
        if (page == Page.UnSpecified)
        {
            yield break;
        }

        var newTopPage = FindPageComponent(page);
        var oldTopPage = _displayPages.LastOrDefault();

        // Showing the page that is already on top does nothing and does not set the changing flag.
        if (newTopPage == oldTopPage)
        {
            yield break;
        }

        _isPageChanging = true;

        // The old top page is guarded for the whole transition, and Disposable.Empty stands in
        // when the stack is empty.
        var oldPageGuard = (oldTopPage != null) ? oldTopPage.GetGuardDisposable() : Disposable.Empty;

        // The flag is cleared whenever the coroutine leaves this block, including on each early
        // yield break.
        using (Disposable.Create(() => _isPageChanging = false))
        {
            using (oldPageGuard)
            {
                // 次ページのセット処理
                SetReceivableData(newTopPage, data);
                // If OnPreShow fails, nothing has been hidden yet and the stack is unchanged.
                yield return SafeCallEnumerator(newTopPage.OnPreShow(), obj => _flg = obj);
                if (_flg == false)
                {
                    yield break;
                }

                // 今のページを隠す
                var hidelist = Enumerable.Reverse(_displayPages).ToArray();
                for (int i = 0; i < hidelist.Length; i++)
                {
                    if (i == 0)
                    {
                        yield return SafeCallEnumerator(hidelist[i].OnHideAwake(), obj => _flg = obj);
                        if (_flg == false)
                        {
                            yield break;
                        }

                        hidelist[i].Hide(true);
                    }
                    else
                    {
                        hidelist[i].Hide(false);
                    }
                }

                yield return SafeCallEnumerator(newTopPage.OnShowAwake(), obj => _flg = obj);
                if (_flg == false)
                {
                    // If OnShowAwake fails, only the old top page is shown again, lower pages stay
                    // hidden, and the stack is unchanged.
                    if (oldTopPage != null)
                    {
                        oldTopPage.Show(true);
                    }
                    yield break;
                }

                if (isAdditive == false)
                {
                    // A non-additive show empties the stack, so the new page becomes the only
                    // entry and no page back handler is registered.
                    _displayPages.Clear();
                }

                _displayPages.Add(newTopPage);
                newTopPage.Show(true);
                SafeCallPageChanged();
                SetBackEvent();
            }
        }
    }

    // ページを消す
    private IEnumerator HidePageTask()
    {
        // A request made while a page change is running is dropped, not queued.
        if (_isPageChanging)
        {
            yield break;
        }

        var oldTopPage = _displayPages.LastOrDefault();
        // The top page is removed only once it is hidden, so a failed OnPreShow or OnHideAwake
        // leaves it on screen and on the stack.
        var newTopPage = _displayPages.Count >= 2 ? _displayPages[_displayPages.Count - 2] : null;

        _isPageChanging = true;
        using (Disposable.Create(() => _isPageChanging = false))
        {
            using (oldTopPage.GetGuardDisposable())
            {
                // newTopPage is null when only one page is stacked, and the pop then leaves the
                // stack empty.
                if (newTopPage != null)
                {
                    yield return SafeCallEnumerator(newTopPage.OnPreShow(), obj => _flg = obj);
                    if (_flg == false)
                    {
                        yield break;
                    }
                }

                yield return SafeCallEnumerator(oldTopPage.OnHideAwake(), obj => _flg = obj);
                if (_flg == false)
                {
                    yield break;
                }

                oldTopPage.Hide(true);
                // The page is removed before the page below runs OnShowAwake, so a failure there
                // leaves the stack popped and no page visible.
                _displayPages.Remove(oldTopPage);

                if (newTopPage != null)
                {
                    yield return SafeCallEnumerator(newTopPage.OnShowAwake(), obj => _flg = obj);
                    if (_flg == false)
                    {
                        yield break;
                    }

                    newTopPage.Show(true);
                }

                SafeCallPageChanged();
                SetBackEvent();
            }
        }
    }

    // PagePresenterを表示するタスクを開始する
    public void ShowPage(Page page, bool isAdditive = true, ReceivableDataBase data = null)
    {
        // The call returns at once, and callers can watch isUIChangingOrGuarding to see when the
        // change has finished.
        StartCoroutine(ShowPageTask(page, isAdditive, data));
    }

    // PagePresenterを非表示にするタスクを開始する
    public void HidePage()
    {
        StartCoroutine(HidePageTask());
    }

    /// <summary>
    /// In a scene whose name contains "Home", dialogs are looked up under DialogUICanvas at
    /// PageUI/{name}Dialog, and in other scenes under DialogUI.
    /// </summary>
    private DialogPresenter FindDialogComponent(Dialog dialog)
    {
        if (SceneManager.GetActiveScene().name.Contains(Scene.Home.ToString()))
        {
            return GameObject.Find("DialogUICanvas").transform.Find(string.Format("PageUI/{0}Dialog", dialog.ToString())).GetComponent<DialogPresenter>();
        }
        else
        {
            return GameObject.Find("DialogUI").transform.Find(dialog.ToString() + "Dialog").GetComponent<DialogPresenter>();
        }
    }

    /// <summary>
    /// UIManagerの表示ダイアログをスタックする
    /// 注意）戻るボタンがダイアログに実装されている場合
    /// <para>まず実装してある戻る処理を実行し、ダイアログが閉じる</para>
    /// <para>その後、ページへ戻る処理を実行するので実装してしまうと遷移がおかしいので注意 </para>
    /// </summary>
    /// <returns>The dialog.</returns>
    /// <param name="dialog">Dialog.</param>
    /// <param name="data">Data.</param>
    public DialogPresenter ShowDialog(Dialog dialog, ReceivableDataBase data = null, bool IsOverlay = false)
    {
        // ShowDialog runs synchronously, so this flag is only visible to code that is called from
        // inside it.
        _isDialogChanging = true;
        using (Disposable.Create(() => _isDialogChanging = false))
        {
            if (_displayDialogs.LastOrDefault() != null)
            {
                // An emote dialog on top is hidden only for BattleDouble, BattleSingle and Single.
                // Other dialogs open over it while it stays visible.
                if (_displayDialogs.LastOrDefault().gameObject.name == "BattleEmoteDialog")
                {
                    switch (dialog)
                    {
                        case Dialog.BattleDouble:
                        case Dialog.BattleSingle:
                        case Dialog.Single:
                            _displayDialogs.LastOrDefault().Hide(false);
                            break;
                        default:
                            break;
                    }
                }
                else if (!IsOverlay)
                {
                    // A non-overlay dialog hides the previous top, and HideDialog shows it again
                    // later because it is then inactive.
                    _displayDialogs.LastOrDefault().Hide(false);
                }
            }

            var dialogPresenter = FindDialogComponent(dialog);
            dialogPresenter.isOverlay = IsOverlay;
            SetReceivableData(dialogPresenter, data);
            _displayDialogs.Add(dialogPresenter);
            dialogPresenter.Show(true);
            SetBackEvent();

            // The presenter is returned so the caller can wait on it, as SafeCallEnumerator does
            // with WaitForDecide.
            return dialogPresenter;
        }
    }

    public void HideDialog()
    {

        _isDialogChanging = true;
        using (Disposable.Create(() => _isDialogChanging = false))
        {
            // First is the bottom of the dialog stack, and the special cases below depend on it.
            var First_Dialog = _displayDialogs.First();

            bool hideFlag = true;
            // 一番下がEmoteSelDialogだったら
            if (First_Dialog != null)
            {
                if (First_Dialog.gameObject.name == "BattleEmoteDialog")
                {
                    // Back対象を最上位にする
                    Debug.Log("1st Dlg is EmoteSelDlg...");
                    // When the bottom emote dialog was declined, the emote dialog is removed
                    // instead of the top one, and the remaining top is shown again.
                    if (First_Dialog.decisionType == DecisionType.No)
                    {
                        First_Dialog.Hide(true);
                        _displayDialogs.Remove(First_Dialog);
                        if (_displayDialogs.LastOrDefault() != null)
                        {
                            _displayDialogs.LastOrDefault().Show(false);
                        }
                        SetBackEvent();
                        return;
                    }
                    else
                    {
                        // When the emote dialog sits at the bottom and was not declined, the top
                        // dialog is hidden with Hide(false).
                        hideFlag = false;
                    }
                }
                else if (First_Dialog.isOverlay && First_Dialog == _displayDialogs.Last())
                {
                    First_Dialog.Hide(true);
                    _displayDialogs.Remove(First_Dialog);
                    if (_displayDialogs.LastOrDefault() != null)
                    {
                        _displayDialogs.LastOrDefault().Show(false);
                    }
                    SetBackEvent();
                    return;
                }
            }

            var Last_Dialog = _displayDialogs.Last();
            Last_Dialog.Hide(hideFlag);;
            _displayDialogs.Remove(Last_Dialog);
            // A dialog under the removed one is shown again only if it was deactivated. An emote
            // dialog that is still active is instead marked with decision YES.
            if (_displayDialogs.LastOrDefault() != null && !_displayDialogs.LastOrDefault().gameObject.activeInHierarchy)
            {
                _displayDialogs.LastOrDefault().Show(true);
            }
            // Emoteダイアログが背面に存在する場合
            else if (_displayDialogs.LastOrDefault() != null && _displayDialogs.LastOrDefault().gameObject.name == "BattleEmoteDialog")
            {
                var dialog = _displayDialogs.LastOrDefault() as Battle.EmoteSelectDialog;
                dialog.SetDecisionYES();
            }
            SetBackEvent();
        }
    }

    public void ClrEmoteDLG()
    {
        foreach (var nowDialog in _displayDialogs)
        {
            if (nowDialog.gameObject.name == "BattleEmoteDialog")
            {
                nowDialog.Hide(false);
                // The loop stops right after Remove, because the list cannot be iterated further
                // once it has changed.
                _displayDialogs.Remove(nowDialog);
                break;
            }
        }
    }
}
