/*
 * Fills one row of an event ranking list from the ranker at the given index of the user data
 * repository's Halloween ranking model. The portrait, rank badge and leader card are set only when
 * their source values are present. Name, ID, level and ranking text are written on every call.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class EventChristmasRankingItem : MonoBehaviour, IScrollItem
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
            // The badge path drops the rank suffix when the title is god in any letter case. Title
            // Silver with rank 2 gives Rank/Silver_2.png, while God gives Rank/God.png.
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
        // When either title ID is zero, _title is left untouched, as are _chara, _rank and
        // _defCard when their own checks fail.
        if (Ranker.AfterTitleId != 0 && Ranker.BeforeTitleId != 0)
        {
            _title.resizeTextMaxSize = _title.fontSize;
            _title.text = Ranker.GetTitleString();
            // The best-fit maximum is capped at the current font size, so titles over 12
            // characters can only shrink, never grow.
            _title.resizeTextForBestFit = _title.text.Length > 12;
        }
        _ranking.text = string.Format("{0}位", Ranker.Ranking);
    }

}
