/*
 * Pops up a card's detail panel during battle, optionally highlighting it as an attack or trigger
 * card, and hides it automatically after three seconds. Open stops any pending close timer before
 * showing, and OnShowStart starts a fresh one, so each open restarts the countdown. The show and
 * hide tweens fade the canvas group alpha and scale the panel between 95% and full size in
 * parallel. The start and complete hooks set alpha, interactivity and active state at each end of
 * a tween. UpDateLayout stretches the background frame to follow the group's height, measured
 * against sizes captured on its first call.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class BattleCardDetailDialog : PresenterBase
{
    [SerializeField]
    private BattleCardItemDetail _cardDetail;
    [SerializeField]
    private GameObject _attackHighlight;
    [SerializeField]
    private GameObject _triggerHighlight;

    /// <summary>
    /// Time in seconds from the start of a show until CloseCardDetail hides the panel.
    /// </summary>
    private const float CardDetailDisplaySeconds = 3.0f;
    private Coroutine closeCardDetailCoroutine;

    Vector2 m_vOrgBG_Size = new Vector2();
    /// <summary>
    /// -1 marks the original sizes as not yet captured. UpDateLayout treats any negative value of
    /// m_fOrgSpacing this way.
    /// </summary>
    float m_fOrgSpacing = -1f;
    float m_fOrgHeight = -1f;

    readonly Vector3 MIN_TRANSFORM_SCALE_VALUE = Vector3.one * 0.95f;

    // Use this for initialization
    void Start()
    {
    }

    protected override Sequence GetShowSequence()
    {
        // Join makes the scale-up to full size run alongside the alpha fade to 1, both over
        // DEFAULT_TWEEN_DURATION.
        return base.GetShowSequence().Append(DOTween.To(() => _cg.alpha, x => _cg.alpha = x, 1, DEFAULT_TWEEN_DURATION)).Join(transform.DOScale(Vector3.one, DEFAULT_TWEEN_DURATION));
    }
    protected override Sequence GetHideSequence()
    {
        // Mirrors the show sequence, fading to 0 while shrinking back to
        // MIN_TRANSFORM_SCALE_VALUE.
        return base.GetHideSequence().Append(DOTween.To(() => _cg.alpha, x => _cg.alpha = x, 0, DEFAULT_TWEEN_DURATION)).Join(transform.DOScale(MIN_TRANSFORM_SCALE_VALUE, DEFAULT_TWEEN_DURATION));
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        // Starts invisible, non-interactive and at 95% scale, which is the end state of the hide
        // sequence, so the show tween grows from there.
        SetCanvasGroup(0, false);
        SetGameObject(true);
        transform.localScale = MIN_TRANSFORM_SCALE_VALUE;
        // The handle is kept so a later Open can cancel this timer.
        closeCardDetailCoroutine = StartCoroutine(CloseCardDetail());
        UpDateLayout();
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();
        // Once shown, the panel becomes fully opaque and interactive.
        SetCanvasGroup(1, true);
        SetGameObject(true);
        transform.localScale = Vector3.one;
        UpDateLayout();
    }

    protected override void OnHideStart()
    {
        base.OnHideStart();
        // Interactivity is turned off as soon as hiding starts, while the panel stays visible for
        // the fade.
        SetCanvasGroup(1, false);
        SetGameObject(true);
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();
        SetCanvasGroup(0, false);
        SetGameObject(false);
    }

    private void ChangeDisplayCard(MasterCardModel model)
    {
        _cardDetail.SetInformation(model, CardItemBase.DisplayType.Unspecified);
    }

    public void Open(MasterCardModel cardModel, bool isAttack = false, bool isTrigger = false)
    {
        if (closeCardDetailCoroutine != null)
        {
            // Stopping the old timer keeps an earlier open from hiding a newly opened card early.
            StopCoroutine(closeCardDetailCoroutine);
        }

        Show(true);
        SetGameObject(true);
        // Adds 0.1 to the original spacing, and the background grows by however much the group's
        // height changes.
        UpDateLayout(0.1f);
        ChangeDisplayCard(cardModel);
        _attackHighlight.SetActive(isAttack);
        _triggerHighlight.SetActive(isTrigger);
    }

    public void OpenAttack(MasterCardModel cardModel)
    {
        Open(cardModel, isAttack: true);
    }

    public void OpenTrigger(MasterCardModel cardModel)
    {
        Open(cardModel, isTrigger: true);
    }

    IEnumerator CloseCardDetail()
    {
        yield return new WaitForSeconds(CardDetailDisplaySeconds);
        // Hides only while the panel is shown or hiding, so a panel that is already hidden is left
        // alone.
        if (displayState == DisplayState.Show || displayState == DisplayState.Hiding)
        {
            Hide();
        }
    }

    private void UpDateLayout(float fAdj = 0f)
    {
        // Finds the children by path. This throws if BattleCardDetail, Group or detailframe is
        // missing.
        GameObject group = gameObject.transform.Find("BattleCardDetail").Find("Group").gameObject;
        GameObject bg = gameObject.transform.Find("BattleCardDetail").Find("detailframe").gameObject;
        VerticalLayoutGroup vl = group.GetComponent<VerticalLayoutGroup>();
        if(vl != null)
        {
            // The first call captures the original spacing, group height and background size.
            // Every later call works from these values instead of compounding earlier changes.
            if (m_fOrgSpacing < 0f)
            {
                m_fOrgSpacing = vl.spacing;
                m_fOrgHeight = vl.GetComponent<RectTransform>().sizeDelta.y;
                m_vOrgBG_Size = bg.GetComponent<RectTransform>().sizeDelta;
            }
            vl.spacing = m_fOrgSpacing + fAdj;
            Vector2 vNew = m_vOrgBG_Size;
            float fNewHeight = vl.GetComponent<RectTransform>().sizeDelta.y;
            // Example: with an original background height of 400, an original group height of 300
            // and a current group height of 320, the background height becomes 420.
            vNew.y += fNewHeight - m_fOrgHeight;
            bg.GetComponent<RectTransform>().sizeDelta = vNew;
        }
    }
}
