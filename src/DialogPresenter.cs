/*
 * Base for dialogs built on PresenterBase. Show clears the decision, subclasses set _decisionType,
 * and WaitForDecide lets a coroutine wait until it is set. Showing activates a back screen and
 * tweens the dialog's alpha and scale up from 0.95 while the back screen fades to half alpha;
 * hiding destroys the back screen and tweens the dialog back down. The back screen is created
 * lazily from a BG template in the scene and forwards clicks to the UIManager back handler.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class DialogPresenter : PresenterBase
{
    [HideInInspector]
    public bool isOverlay;

    protected readonly Vector3 MIN_TRANSFORM_SCALE_VALUE = Vector3.one * 0.95f;
    protected const float MIN_BACKSCREEN_ALPHA_VALUE = 0.5f;
    /// <summary>
    /// Null until a subclass records a decision. decisionType reads .Value, so reading it before
    /// then throws InvalidOperationException.
    /// </summary>
    protected DecisionType? _decisionType;

    private int _index;

    public DecisionType decisionType { get { return _decisionType.Value; } }

    public override void Show(bool withAnimation)
    {
        _decisionType = null;
        base.Show(withAnimation);
    }

    public override void Hide(bool withAnimation)
    {
        base.Hide(withAnimation);
    }

    public virtual CustomYieldInstruction WaitForDecide()
    {
        return new WaitUntil(() => _decisionType != null);
    }

    protected override Sequence GetShowSequence()
    {
        // The three tweens are joined, so the alpha, the scale and the back-screen fade run
        // together over DEFAULT_TWEEN_DURATION.
        return base.GetShowSequence()
            .Append(DOTween.To(() => this._cg.alpha, x => this._cg.alpha = x, 1f, DEFAULT_TWEEN_DURATION))
            .Join(transform.DOScale(Vector3.one, DEFAULT_TWEEN_DURATION))
            .Join(DOTween.ToAlpha(() => this._backScreen.color, x => this._backScreen.color = x, MIN_BACKSCREEN_ALPHA_VALUE, DEFAULT_TWEEN_DURATION));
    }

    protected override Sequence GetHideSequence()
    {
        // A destroyed Unity object compares equal to null, so once this takes effect the getter
        // builds a new back screen on the next show.
        UnityEngine.Object.Destroy(_backScreen.gameObject);

        return base.GetHideSequence()
            .Append(DOTween.To(() => this._cg.alpha, x => this._cg.alpha = x, 0f, DEFAULT_TWEEN_DURATION))
            .Join(transform.DOScale(MIN_TRANSFORM_SCALE_VALUE, DEFAULT_TWEEN_DURATION));
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        SetCanvasGroup(0f, false);
        SetGameObject(true);

        // Keeps the back screen's current alpha and activates it; the show tween then fades it to
        // 0.5.
        SetBackScreen(_backScreen.color.a, true, _index);
        SetTransform(MIN_TRANSFORM_SCALE_VALUE);
        transform.SetAsLastSibling();
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        SetCanvasGroup(1f, true);
        SetGameObject(true);

        SetBackScreen(MIN_BACKSCREEN_ALPHA_VALUE, true);
        SetTransform(Vector3.one);
        transform.SetAsLastSibling();
    }

    protected override void OnHideStart()
    {
        base.OnHideStart();

        SetCanvasGroup(1f, false);
        SetGameObject(true);

    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();

        SetCanvasGroup(0f, false);
        SetGameObject(false);
    }

    protected void SetTransform(Vector3 scale)
    {
        this.transform.localScale = scale;
    }

    #region BackScreen
    Image _backScreenCache;
    Image _backScreen
    {
        get
        {
            if (_backScreenCache == null)
            {
                _backScreenCache = Instantiate().GetComponent<Image>();
                _backScreenCache.OnPointerClickAsObservable()
                    .Where(_ => !UIManager.Instance.isUIChangingOrGuarding && UIManager.Instance.isDialogBackEnable)
                    .Subscribe(_ =>
                    {
                        UIManager.Instance.onBacked.Invoke();
                    }).AddTo(_backScreenCache);
            }
            return _backScreenCache;
        }
    }

    private GameObject Instantiate()
    {
        GameObject go;
        Transform par;
        // Any active scene whose name contains the Home scene name uses the PageUI template under
        // DialogUICanvas; all other scenes use the DialogUI one.
        if (SceneManagerHelper.ActiveSceneName.Contains(Scene.Home.ToString()))
        {
            go = GameObject.Find("DialogUICanvas").transform.Find("PageUI/BG").gameObject;
            par = GameObject.Find("DialogUICanvas").transform.Find("PageUI").transform;
        }
        else
        {
            go = GameObject.Find("DialogUI").transform.Find("BG").gameObject;
            par = GameObject.Find("DialogUI").transform;
        }

        var bg = UnityEngine.Object.Instantiate(go);
        bg.transform.localScale = Vector3.one;
        bg.transform.localPosition = new Vector3(0, 0, 0);
        // With worldPositionStays false, the unit scale and zero local position set above are kept
        // under the new parent.
        bg.transform.SetParent(par, false);
        bg.transform.SetAsLastSibling();
        bg.SetActive(true);
        return bg;
    }

    private void SetBackScreen(float alpha, bool activateGameObject, int index = 0)
    {
        _backScreen.color = new Color(_backScreen.color.r, _backScreen.color.g, _backScreen.color.b, alpha);
        _backScreen.gameObject.SetActive(activateGameObject);
    }
    #endregion
}
