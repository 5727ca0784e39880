/*
 * Shows one level-up reward per level gained, for either a story quest or a rank match result,
 * over a background that pulses in a loop. currentLevelIndex counts the levels shown; each next
 * click advances it and shows that index's reward while BeforeLevel plus the index is below
 * afterLevel, then reopens the story or multi result page with alreadyLevelup true. The winner
 * flag arrives through SetReceivableData and is passed back on.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;

public class BattleResultLevelupPageData : ReceivableDataBase
{
    /// <summary>
    /// Forwarded unchanged to the result page opened after the rewards.
    /// </summary>
    public bool winner;
}

public class BattleResultLevelupPage : PagePresenter, IDataReceiver
{
    [SerializeField]
    Button _next = default;
    [SerializeField]
    Image rewardImage = default;
    [SerializeField]
    Text rewardText = default;
    [SerializeField]
    RectTransform levelupBgRect = default;
    [SerializeField]
    float levelupBgAnimScale = default;
    [SerializeField]
    float levelupBgAnimSec = default;

    bool winner;
    DG.Tweening.Sequence titleAnimSeq;
    int currentLevelIndex;
    int afterLevel;
    /// <summary>
    /// Reward names this many characters or longer get a line break before the quantity.
    /// </summary>
    const int limitLineWardNum = 10;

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
        // For example BeforeLevel 5 and AfterLevel 7: index 1 gives 6 < 7 and shows reward 1,
        // index 2 gives 7 < 7, which fails, so the result page opens.
        currentLevelIndex++;

        if(UserDataRepository.Instance.IsPlayingQuest()) {
            UserStoryBattleResultModel storyResult = UserDataRepository.Instance.storyBattleResult;
            if(storyResult != null && storyResult.Result.BeforeLevel + currentLevelIndex < afterLevel) {
                SetRewardItemInfo(storyResult);
                return;
            }
            // alreadyLevelup true makes the result page show the after level and route onward.
            UIManager.Instance.ShowPage(Page.BattleResultStory, false, new BattleResultStoryPageData(){winner = winner, alreadyLevelup = true});
        } else {
            MultiBattleRankMatchResultModel rankMatchResult = UserDataRepository.Instance.rankMatchResultModel;
            if(rankMatchResult != null && rankMatchResult.BeforeLevel + currentLevelIndex < afterLevel) {
                SetRewardItemInfo(rankMatchResult);
                return;
            }
            UIManager.Instance.ShowPage(Page.BattleResultMulti, false, new BattleResultMultiPageData(){winner = winner, alreadyLevelup = true});
        }
    }

    void Display()
    {
        SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlaySe("SE_15");

        if(UserDataRepository.Instance.IsPlayingQuest()) {
            UserStoryBattleResultModel storyResult = UserDataRepository.Instance.storyBattleResult;
            SetInfo(storyResult);
        } else {
            MultiBattleRankMatchResultModel rankMatchResult = UserDataRepository.Instance.rankMatchResultModel;
            SetInfo(rankMatchResult);
        }

        PageAnimation();
    }

    void SetInfo(UserStoryBattleResultModel storyResultModel)
    {
        currentLevelIndex = 0;
        // With no result, afterLevel 0 and no reward are set, so the first click leaves the page.
        if(storyResultModel == null) {
            afterLevel = 0;
            return;
        }

        afterLevel = storyResultModel.Result.AfterLevel;
        SetRewardItemInfo(storyResultModel);
    }

    void SetInfo(MultiBattleRankMatchResultModel rankMatchResultModel)
    {
        currentLevelIndex = 0;
        if(rankMatchResultModel == null) {
            afterLevel = 0;
            return;
        }

        afterLevel = rankMatchResultModel.AfterLevel;
        SetRewardItemInfo(rankMatchResultModel);
    }

    void SetRewardItemInfo(UserStoryBattleResultModel storyResultModel)
    {
        if(storyResultModel == null)
            return;

        // When fewer rewards exist than the current index, only the text is cleared.
        if(storyResultModel.Result.LevelUpReward != null && currentLevelIndex < storyResultModel.Result.LevelUpReward.Length) {
            UserRewardItem rewardItem = storyResultModel.Result.LevelUpReward[currentLevelIndex];
            SetLevelupRewardItem(rewardItem);
        } else {
            rewardText.text = string.Empty;
        }
    }

    void SetRewardItemInfo(MultiBattleRankMatchResultModel rankMatchResultModel)
    {
        if(rankMatchResultModel == null)
            return;

        if(rankMatchResultModel.LevelUpReward != null && currentLevelIndex < rankMatchResultModel.LevelUpReward.Length) {
            UserRewardItem rewardItem = rankMatchResultModel.LevelUpReward[currentLevelIndex];
            SetLevelupRewardItem(rewardItem);
        } else {
            rewardText.text = string.Empty;
        }
    }

    void SetLevelupRewardItem(UserRewardItem rewardItem)
    {
        rewardText.text = rewardItem.ItemName;
        if(limitLineWardNum <= rewardItem.ItemName.Length) {
            rewardText.text += "\n";
        }
        rewardText.text += "\u3000×" + rewardItem.ItemNum.ToString();

        AssetLoader.Instance.SetTextureAsObservable(rewardImage, rewardItem.ItemType, rewardItem.ItemId, ImageSize.UnSpecified)
            .Subscribe();
    }

    /// <summary>
    /// Scales up to levelupBgAnimScale and back to 1, repeating without end (-1 loops) until the
    /// sequence is killed on hide.
    /// </summary>
    void PageAnimation()
    {
        titleAnimSeq = DOTween.Sequence();
        titleAnimSeq
            .Append(levelupBgRect.DOScale(levelupBgAnimScale, levelupBgAnimSec))
            .Append(levelupBgRect.DOScale(1f, levelupBgAnimSec))
            .SetLoops(-1);
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        Display();
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();
        // Ends the endless pulse loop.
        titleAnimSeq.Kill();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        winner = (data as BattleResultLevelupPageData).winner;
    }
}
