/*
 * Shows the reward from a rank match on a battle result page and sends the Next button to
 * whichever result page comes next. The sending page passes a BattleResultCampaignPageData through
 * SetReceivableData, which stores the winner flag. When the page is shown, OnShowStart reads the
 * shared rankMatchResultModel from UserDataRepository and fills in the reward name, icon and
 * remaining count. Only the Halloween and Christmas result pages receive the winner flag.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;

/// <summary>
/// Carries the battle outcome to this page; the flag stays false unless the sender sets it.
/// </summary>
public class BattleResultCampaignPageData : ReceivableDataBase
{
    public bool winner = false;
}

[System.Serializable]
public class BattleResultCampaignUI
{
    public Image rewardIcon;

    public Text rewardText;

    public Text receiveNum;

    public Text receiveAlready;
}

public class BattleResultCampaignPage : PagePresenter, IDataReceiver
{
    [SerializeField]
    private Button _next;

    [SerializeField]
    private BattleResultCampaignUI resultUI;

    /// <summary>
    /// A reward name with at least this many characters gets a line break before its count.
    /// </summary>
    private const int limitLineWardNum = 10;

    /// <summary>
    /// Set by SetReceivableData and read only when Next leads to the Halloween or Christmas page.
    /// </summary>
    private bool winner = false;

    // Use this for initialization
    void Start()
    {
        _next.OnClickAsObservable().Subscribe(_ =>
        {
            // The checks run in order and the first match wins. A battle result that is not a CPU
            // rank match goes to the follow-friend page even if the Homunculus, Halloween or
            // Christmas flag is also set. If no flag matches, the Home scene loads.
            if (SingletonMonoBehaviour<UserDataRepository>.Instance.isBattleResult && !SingletonMonoBehaviour<UserDataRepository>.Instance.isRankMatchCPU)
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultFollowFriend);
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isHomunculusResult)
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultHomu);
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isHalloweenResult)
            {
                // ハロウィン返し
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultHalloween, false,
                   new BattleResultHalloweenPageData() { winner = winner });
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isChristmasResult)
            {
                // クリスマス返し
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultChristmas, false,
                   new BattleResultChristmasPageData() { winner = winner });
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(Scene.Home.ToString());
            }
        })
        .AddTo(this.gameObject);
    }

    void Display()
    {
        var rankMatchResultModel = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchResultModel;

        // 報酬情報を表示
        SetInfo(rankMatchResultModel);
    }

    /// <summary>
    /// Start-of-battle rewards take precedence over play rewards, and only the first item of the
    /// chosen array is shown. If both arrays are null or empty, nothing is written and the UI keeps
    /// its earlier contents.
    /// </summary>
    private void SetInfo(MultiBattleRankMatchResultModel rankMatchResultModel)
    {
        // 対戦開始報酬情報があればそちらを優先して設定する
        if (rankMatchResultModel.MultiStartRewardItems != null && 0 < rankMatchResultModel.MultiStartRewardItems.Length)
        {
            SetRewardItem(rankMatchResultModel.MultiStartRewardItems[0]);
            SetRewardRest(rankMatchResultModel.MultiStartRewardRest);
        }
        else if (rankMatchResultModel.MultiPlayRewardItems != null && 0 < rankMatchResultModel.MultiPlayRewardItems.Length)
        {
            SetRewardItem(rankMatchResultModel.MultiPlayRewardItems[0]);
            SetRewardRest(rankMatchResultModel.MultiPlayRewardRest);
        }
    }

    private void SetRewardItem(UserRewardItem rewardItem)
    {
        resultUI.rewardText.text = rewardItem.ItemName;

        // Example: a 12-character name is followed by a newline and then the count, while a
        // 9-character name keeps the count on the same line.
        if (limitLineWardNum <= rewardItem.ItemName.Length)
        {
            resultUI.rewardText.text += "\n";
        }

        // Appends a full-width space, a multiplication sign and the quantity; a quantity of 3 ends
        // the text with ×3.
        resultUI.rewardText.text += "　×" + rewardItem.ItemNum.ToString();

        // The returned observable is subscribed with no handlers, so the icon loads without the
        // page waiting for it.
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(resultUI.rewardIcon, rewardItem.ItemType, rewardItem.ItemId).Subscribe();
    }

    private void SetRewardRest(int rest)
    {
        // With receipts left, the count appears in yellow through a rich-text color tag. At zero
        // or below, the count label is hidden and the already-received label is shown. Only this
        // second branch changes visibility.
        if (0 < rest)
        {
            resultUI.receiveNum.text = "残り　<color=#FFFF00>" + rest.ToString() + "回</color>";
        }
        else
        {
            resultUI.receiveNum.gameObject.SetActive(false);
            resultUI.receiveAlready.gameObject.SetActive(true);
        }
    }

    // PagePresenterの仮想関数をoverrideすることで、各シーンの独自の処理を記述できます
    protected override void OnShowStart()
    {
        base.OnShowStart();

        // Runs on every show, so the reward info reflects whatever rankMatchResultModel the
        // repository holds at that moment.
        Display();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // Stores only the winner flag; a later send overwrites it.
        var d = data as BattleResultCampaignPageData;
        winner = d.winner;
    }
}
