/*
 * Shows the player's level and experience bar after a rank match, then routes to the next result
 * page. Shown first with alreadyLevelup false, it displays the before level and experience and
 * animates the bar toward the after experience; if the level rose, the bar's end opens the
 * level-up page, which returns here with alreadyLevelup true to show the after values. The next
 * button then picks, in order, the level-up page, campaign, point-reward, Halloween, Christmas,
 * follow-friend or Home.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;

using UnityEngine.SceneManagement;

public class BattleResultMultiPageData : ReceivableDataBase
{
    public bool winner;
    public bool alreadyLevelup;
}

public class BattleResultMultiPage : PagePresenter, IDataReceiver
{
    [SerializeField]
    UI_Button _next = default;
    [SerializeField]
    BattleResultMultiUI resultUI = default;

    bool winner;
    bool alreadyLevelup;
    int beforeExp;
    int afterExp;

    void Start()
    {
        SetNextButton();
    }

    void SetNextButton()
    {
        _next
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                NextButtonOnClick();
            })
            .AddTo(gameObject);
    }

    void NextButtonOnClick()
    {
        // Reached when the level rose but the bar had nothing to animate, so the button opens the
        // level-up page instead.
        if(!alreadyLevelup) {
            UIManager.Instance.ShowPage(Page.BattleResultLevelup, true, new BattleResultLevelupPageData(){winner = winner});
            return;
        }

        MultiBattleRankMatchResultModel rankMatchResult = UserDataRepository.Instance.rankMatchResultModel;
        if(rankMatchResult.IsCampaign()) {
            UIManager.Instance.ShowPage(Page.BattleResultCampaign, false, new BattleResultCampaignPageData(){winner = winner});
            return;
        }

        if(UserDataRepository.Instance.isHomunculusResult) {
            UIManager.Instance.ShowPage(Page.BattleResultHomu, false, null);
            return;
        }

        if(UserDataRepository.Instance.isHalloweenResult) {
            UIManager.Instance.ShowPage(Page.BattleResultHalloween, false, new BattleResultHalloweenPageData(){winner = winner});
            return;
        }

        if(UserDataRepository.Instance.isChristmasResult) {
            UIManager.Instance.ShowPage(Page.BattleResultChristmas, false, new BattleResultChristmasPageData(){winner = winner});
            return;
        }

        // The follow-friend page only follows a battle result that was not against the CPU.
        if(UserDataRepository.Instance.isBattleResult && !UserDataRepository.Instance.isRankMatchCPU) {
            UIManager.Instance.ShowPage(Page.BattleResultFollowFriend, false, null);
        } else {
            SceneManager.LoadScene(Scene.Home.ToString());
        }
    }

    void Display()
    {
        _next.gameObject.SetActive(alreadyLevelup);

        MultiBattleRankMatchResultModel rankMatchResult = UserDataRepository.Instance.rankMatchResultModel;
        SetInfo(rankMatchResult);

        // The coroutine runs up to its first wait before this check, but the tween's callback
        // reads alreadyLevelup only on completion, so setting it here still stops the level-up
        // page.
        if(!alreadyLevelup) {
            StartCoroutine(PageAnimation());
            if(rankMatchResult.AfterLevel <= rankMatchResult.BeforeLevel) {
                alreadyLevelup = true;
                _next.gameObject.SetActive(true);
            }
        }
    }

    void SetInfo(MultiBattleRankMatchResultModel rankMatchResultModel)
    {
        // The level row of the master table gives the bar's range; a level past the table leaves
        // levelModel null, total 0 and the maximum shown as "-".
        int level = alreadyLevelup ? rankMatchResultModel.AfterLevel : rankMatchResultModel.BeforeLevel;
        resultUI.level.text = level.ToString();

        MasterUserLevelModel levelModel = null;
        if(level < MasterDataRepository.Instance.master.MasterUserLevels.Length) {
            levelModel = MasterDataRepository.Instance.master.MasterUserLevels[level];
        }

        int totalExp = levelModel != null ? levelModel.TotalExp : 0;
        beforeExp = rankMatchResultModel.BeforeExp;
        // Experience is capped at the level's total, for example a total of 500 and AfterExp 620
        // fills the bar to 500.
        afterExp = Mathf.Min(rankMatchResultModel.AfterExp, totalExp);

        resultUI.levelExpSliderMax.text = levelModel != null ? totalExp.ToString() : "-";
        resultUI.expSlider.minValue = levelModel != null ? levelModel.GetMinExp() : 0;
        resultUI.expSlider.maxValue = totalExp;
        resultUI.expSlider.value = alreadyLevelup ? afterExp : beforeExp;
        resultUI.levelExpSliderCount.text = alreadyLevelup ? afterExp.ToString() : beforeExp.ToString();

        AssetLoader.Instance.SetTextureAsObservable(rankMatchResultModel.Banner, ImageSize.UnSpecified, resultUI.banner)
            .Subscribe();
    }

    IEnumerator PageAnimation()
    {
        yield return ExpUpAnim();
    }

    IEnumerator ExpUpAnim()
    {
        // Nothing runs when experience did not rise or the slider has no range. In that case the
        // level-up page is not opened automatically; the next button is shown instead.
        if(beforeExp >= afterExp || resultUI.expSlider.maxValue == 0f) {
            _next.gameObject.SetActive(true);
            yield break;
        }

        SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlaySe("SE_31");

        DOTween.To(() => resultUI.expSlider.value, x => resultUI.expSlider.value = x, (float)Mathf.Min(afterExp, (int)resultUI.expSlider.maxValue), resultUI.sliderSec)
            .OnComplete(() =>
            {
                if(!alreadyLevelup) {
                    UIManager.Instance.ShowPage(Page.BattleResultLevelup, false, new BattleResultLevelupPageData(){winner = winner});
                }
            });

        // The count text counts up from beforeExp as whole numbers, alongside the slider tween.
        DOTween.To(() => beforeExp, x => resultUI.levelExpSliderCount.text = x.ToString(), Mathf.Min(afterExp, (int)resultUI.expSlider.maxValue), resultUI.sliderSec);

        yield return new WaitForSeconds(resultUI.sliderSec);
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        Display();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        winner = (data as BattleResultMultiPageData).winner;
        // The level-up page sets this to true when it hands control back here.
        alreadyLevelup = (data as BattleResultMultiPageData).alreadyLevelup;
    }
}
