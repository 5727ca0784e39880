/*
 * Fills a reusable profile panel from UserDataRepository. Name, character image and leader card
 * come from the common data, and win counts, streaks, points and the rank icon come from the
 * battle model chosen by ProfileType. Each UI field is null-checked, so one prefab can omit the
 * labels a given mode does not show. Images are handed to AssetLoader with the target component,
 * and the returned observables are subscribed with no handlers.
 */
using Assets;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ReuseProfile : MonoBehaviour
{
  [SerializeField]
  Text _name;
  [SerializeField]
  Text _playerId;
  [SerializeField]
  Text _total;
  [SerializeField]
  Text _chain;
  [SerializeField]
  Text _maxChain;
  [SerializeField]
  Text _point;
  [SerializeField]
  Image _chara;
  [SerializeField]
  Image _rank;
  [SerializeField]
  CardItemDeformed _defCard;

  /// <summary>
  /// Selects which model SetInformation reads: MultiTop uses multiBattleUserDataModel, RankMatch
  /// uses rankMatchStatus, and FriendMatch and RoomMatch share multiStatusModel.
  /// </summary>
  public enum ProfileType
  {
    MultiTop,
    RankMatch,
    FriendMatch,
    RoomMatch
  }

  public void SetInformation(ProfileType displayType)
  {
    var userData = UserDataRepository.Instance;
    var common = userData.common as UserCommonModel;

    if (_name != null)
    {
      _name.text = common.Name;
    }

    if (_chara != null)
    {
      AssetLoader.Instance.SetTextureAsObservable(common.GetCostumePath(), ImageSize.M, _chara).Subscribe();
    }

    if (_defCard != null)
    {
      _defCard.SetImformation(common.GetLeaderCardMaster());
    }

    switch (displayType)
    {
      case ProfileType.MultiTop:
        var multiBattle = userData.multiBattleUserDataModel as MultiBattleUserDataModel;
        // The localized templates receive the number as {0}. MultiTop fills only the total wins
        // and the maximum streak, leaving the current-streak, point and rank fields untouched.
        if (_total != null) _total.text = string.Format(LangaugeManager.Instance.LocalizeText("ProfileText_InterpersonalTotalNumberOfVictories"), multiBattle.Win);
        if (_maxChain != null) _maxChain.text = string.Format(LangaugeManager.Instance.LocalizeText("ProfileText_InterpersonalMaximumNumberOfContests"), multiBattle.MaxWinningStreak);
        break;

      case ProfileType.RankMatch:
        var rankMatch = userData.rankMatchStatus as MultiBattleRankMatchStatusModel;
        if (_total != null) _total.text = string.Format(LangaugeManager.Instance.LocalizeText("ProfileText_InterpersonalTotalNumberOfVictories"), rankMatch.Win);
        // The current streak and points use fixed format strings instead of localized ones; for
        // example, a Point of 120 becomes "120pt".
        if (_chain != null) _chain.text = string.Format("{0}連勝中", rankMatch.WinningStreak);
        if (_maxChain != null) _maxChain.text = string.Format(LangaugeManager.Instance.LocalizeText("ProfileText_InterpersonalMaximumNumberOfContests"), rankMatch.MaxWinningStreak);
        if (_point != null) _point.text = string.Format("{0}pt", rankMatch.Point);
        if (_rank != null)
        {
          // A Title equal to "god" in any letter case gives a file name without the rank suffix.
          // Title "God" gives "Rank/God.png", while Title "Silver" with Rank 3 gives
          // "Rank/Silver_3.png".
          var path = rankMatch.Title.ToLower().Equals("god") ? string.Format("Rank/{0}.png", rankMatch.Title) : string.Format("Rank/{0}_{1}.png", rankMatch.Title, rankMatch.Rank);
          AssetLoader.Instance.SetTextureAsObservable(path, ImageSize.UnSpecified, _rank).Subscribe();
        }
        break;

      // Friend and room matches fall through to one branch and read the same status model, so both
      // show identical numbers.
      case ProfileType.FriendMatch:
      case ProfileType.RoomMatch:
        var multi = userData.multiStatusModel as MultiStatusModel;
        if (_total != null) _total.text = string.Format(LangaugeManager.Instance.LocalizeText("ProfileText_InterpersonalTotalNumberOfVictories"), multi.Win);
        if (_chain != null) _chain.text = string.Format("{0}連勝中", multi.WinningStreak);
        if (_maxChain != null) _maxChain.text = string.Format(LangaugeManager.Instance.LocalizeText("ProfileText_InterpersonalMaximumNumberOfContests"), multi.MaxWinningStreak);
        break;
    }
  }
}
