/*
 * Writes one ranker of the Halloween event ranking, taken by index from the user data repository,
 * into a list row. Images are loaded asynchronously through the asset loader. Each image is
 * skipped when its ID is zero or its text is empty, so the earlier image stays in place. Text
 * fields are overwritten on each call.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class EventHalloweenRankingItem : MonoBehaviour, IScrollItem
{
    [SerializeField] Image _chara;
    [SerializeField] Image _rank;
    [SerializeField] CardItemDeformed _defCard;
    [SerializeField] Text _name;
    [SerializeField] Text _playerId;
    [SerializeField] Text _level;
    [SerializeField] Text _title;
    [SerializeField] Text _ranking;

    public void UpdateItem(int count)
    {
        EventHalloweenRankerModel Ranker = SingletonMonoBehaviour<UserDataRepository>.Instance.eventHalloweenRankingModel.Rankers[count];

        if (Ranker.CostumeId != 0)
        {
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(Ranker.GetCostumePath(), ImageSize.M, _chara).Subscribe();
        }
        if (!string.IsNullOrEmpty(Ranker.Title) && !string.IsNullOrEmpty(Ranker.Rank))
        {
            // A title equal to god, ignoring case, uses a single badge file. Any other title is
            // joined with its rank, so title Gold and rank 1 give Rank/Gold_1.png.
            string path = Ranker.Title.ToLower().Equals("god") ? string.Format("Rank/{0}.png", Ranker.Title) : string.Format("Rank/{0}_{1}.png", Ranker.Title, Ranker.Rank);
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(path, ImageSize.UnSpecified, _rank).Subscribe();
        }
        if (Ranker.LeaderCardId != 0)
        {
            _defCard.SetImformation(Ranker.GetLeaderCardMaster());
        }
        if (!string.IsNullOrEmpty(Ranker.Name)) _name.text = Ranker.Name;
        else                               _name.text = "デバッグデータ";
        _playerId.text = string.Format("ID:{0}", Ranker.PlayerId);
        _level.text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("ProfileText_UserLevel"), Ranker.GetUserLevelMaster().Level);
        if (Ranker.AfterTitleId != 0 && Ranker.BeforeTitleId != 0)
        {
            _title.resizeTextMaxSize = _title.fontSize;
            _title.text = Ranker.GetTitleString();
            _title.resizeTextForBestFit = _title.text.Length > 12;
        }
        _ranking.text = string.Format("{0}位", Ranker.Ranking);
    }

}
