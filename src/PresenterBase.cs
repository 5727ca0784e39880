/*
 * Base for a UI panel on a CanvasGroup whose show and hide run as DOTween sequences. Show and Hide
 * each finish any unfinished opposite sequence, build a new one from the overridable Get*Sequence
 * methods, and play it; the sequence callbacks move displayState through Showing, Show, Hiding and
 * Hide. GetGuardDisposable blocks input until the returned object is disposed.
 */
using System.Collections;
using DG.Tweening;
using UniRx;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public abstract class PresenterBase : MonoBehaviourBase
{
    protected const float DEFAULT_TWEEN_DURATION = 0.2f;
    /// <summary>
    /// Keep the last sequence built in each direction, so that the next call in the other direction
    /// can finish it early.
    /// </summary>
    private   Sequence    _showSeqCache;
    private   Sequence    _hideSeqCache;
    private   DisplayState _displayState;
    private   CanvasGroup _cgCache;
    private   bool        _isGuarding;

    public DisplayState displayState => _displayState;

    /// <summary>
    /// 入力を受け取らない
    /// </summary>
    public bool isGuarding => _isGuarding;

    /// <summary>
    /// Showの最初に走るシーケンス作成
    /// </summary>
    /// <returns></returns>
    protected virtual Sequence GetShowSequence()
    {
        // Returned paused so that Show decides when it starts; subclasses can append tweens before
        // it plays.
        return DOTween.Sequence()
                      .OnPlay(() => { OnShowStart(); })
                      .OnComplete(() => { OnShowComplete(); })
                      .Pause();
    }

    /// <summary>
    /// Hideの最初に走るシーケンス作成
    /// </summary>
    /// <returns></returns>
    protected virtual Sequence GetHideSequence()
    {
        return DOTween.Sequence()
                      .OnPlay(() => { OnHideStart(); })
                      .OnComplete(() => { OnHideComplete(); })
                      .Pause();
    }

    protected CanvasGroup _cg => _cgCache ?? (_cgCache = GetComponent<CanvasGroup>());

    /// <summary>
    /// 開始時 Showメソッドが呼ばれ開始した段階で呼ばれる
    /// </summary> 
    protected virtual void OnShowStart()
    {
        _displayState = DisplayState.Showing;
    }

    /// <summary>
    /// 終了時
    /// </summary>
    protected virtual void OnShowComplete()
    {
        _displayState = DisplayState.Show;
    }

    protected virtual void OnHideStart()
    {
        _displayState = DisplayState.Hiding;
    }

    protected virtual void OnHideComplete()
    {
        _displayState = DisplayState.Hide;
    }

    public virtual void Show(bool withAnimation)
    {
        // Kill(true) completes the running hide before removing it, so OnHideComplete runs and the
        // state reaches Hide before the new show begins.
        if (_hideSeqCache != null && _hideSeqCache.IsPlaying() && !_hideSeqCache.IsComplete())
        {
            _hideSeqCache.Kill(true);
        }

        _showSeqCache = GetShowSequence();
        _showSeqCache.Play();

        //アニメーションしない場合
        if (!withAnimation)
        {
            // Without animation, the sequence is completed at once, so the state is Show when this
            // method returns.
            _showSeqCache.Kill(true);
        }
    }

    public virtual void Hide(bool withAnimation = true)
    {
        if (_showSeqCache != null && _showSeqCache.IsPlaying() && !_showSeqCache.IsComplete())
        {
            _showSeqCache.Kill(true);
        }

        _hideSeqCache = GetHideSequence();
        _hideSeqCache.Play();

        if (!withAnimation)
        {
            _hideSeqCache.Kill(true);
        }
    }

    public virtual IEnumerator OnPreShow()
    {
        yield break;
    }

    public virtual IEnumerator OnShowAwake()
    {
        yield break;
    }
    public virtual IEnumerator OnHideAwake()
    {
        yield break;
    }


    /// <summary>
    /// クリック防止のオンオフ切り替えに使用
    /// </summary>
    public System.IDisposable GetGuardDisposable()
    {
        // Guards do not nest: the flag is a single bool, so disposing either of two overlapping
        // guards turns input back on.
        InternalGuard();
        return Disposable.Create(() =>
        {
            InternalUnGuard();
        });
    }

    protected void SetCanvasGroup(float alpha, bool interactable)
    {
        _cg.alpha = alpha;
        _cg.interactable = interactable;
    }

    protected void SetGameObject(bool activate)
    {
        gameObject.SetActive(activate);
    }

    private void InternalGuard()
    {
        _isGuarding = true;
        _cg.interactable = false;
    }

    private void InternalUnGuard()
    {
        _isGuarding = false;
        _cg.interactable = true;
    }
}
