/*
 * Shows one friend row and sends follow or unfollow requests for that friend. UpdateItem stores
 * the friend at the given index of the repository's displaying friends and fills the portrait,
 * rank badge, leader card, status badge and text. Start then wires the button to the friend list
 * page.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class FriendItem : MonoBehaviour, IScrollItem
{
    [SerializeField] private FriendListPage _friendListPage;

    [SerializeField] Image _chara;
    [SerializeField] Image _rank;
    [SerializeField] private CardItemDeformed _defCard;
    [SerializeField] Text _name;
    [SerializeField] Text _playerId;
    [SerializeField] Text _level;
    [SerializeField] Text _title;
    [SerializeField] Text _login;
    [SerializeField] UI_SpriteSwitch _statusImageList;
    [SerializeField] Button _submit;

    UserFriendModel friend;

    private void Start()
    {
        // The click handler is attached only if UpdateItem ran before Start; a row first filled
        // after Start gets no handler.
        if (friend == null)
        {
            return;
        }
        _submit.OnClickAsObservable().Subscribe(_ =>
        {
            // Statuses 0 and 2 call OnClickFollow with 1, statuses 1 and 3 call it with 0, and any
            // other status does nothing. The friend is read at click time, so a later UpdateItem
            // retargets the button.
            switch (friend.Status)
            {
                case 0:
                case 2:
                    StartCoroutine(_friendListPage.OnClickFollow(friend.PlayerId,1));
                    break;
                case 1:
                case 3:
                    StartCoroutine(_friendListPage.OnClickFollow(friend.PlayerId,0));
                    break;
            }
        }).AddTo(gameObject);
    }

    public void UpdateItem(int count)
    {
        friend = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingFriends[count];
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(friend.GetPartnerMaster().ImgPath, ImageSize.M, _chara).Subscribe();
        string path = friend.Title.ToLower().Equals("god") ? string.Format("Rank/{0}.png", friend.Title) : string.Format("Rank/{0}_{1}.png", friend.Title, friend.Rank);
        UnityEngine.Debug.Log(path);
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(path, ImageSize.UnSpecified, _rank).Subscribe();
        _defCard.SetImformation(friend.GetLeaderCardMaster());
        // Status 0 hides the status badge; any other value shows it and picks its sprite by
        // status.
        _statusImageList.gameObject.SetActive(friend.Status != 0);
        _statusImageList.Change(friend.Status);
        _name.text = friend.Name;
        _playerId.text = string.Format("ID:{0}", friend.PlayerId);
        _level.text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("ProfileText_UserLevel"), friend.GetUserLevelMaster().Level);
        _title.resizeTextMaxSize = _title.fontSize;
        _title.text = friend.GetTitleString();
        _title.resizeTextForBestFit = _title.text.Length > 12;
        _login.text = friend.LastLogin;
    }
}
