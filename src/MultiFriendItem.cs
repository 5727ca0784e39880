/*
 * Shows one friend from the friend list in UserDataRepository for the multiplayer room: partner
 * image, rank image, leader card, name and title. UpdateItem copies IsCall into isReceive and sets
 * the button sprite to match. A click then runs the parent's OnReceive coroutine for a calling
 * friend and OnInvite otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class MultiFriendItem : MonoBehaviour, IScrollItem
{
	[SerializeField]
	private MultiRoomPage _parent;

    [SerializeField]
	private Image _chara;

    [SerializeField]
	private Image _rank;

    [SerializeField]
    private CardItemDeformed _defCard;

    [SerializeField]
    private Text _name;

    [SerializeField]
    private Text _title;

    [SerializeField]
    private Button _submit;

    [SerializeField]
    private UI_SpriteSwitch _btnSwitch;

    private UserFriendModel friend;

    private bool isReceive;

    void Start()
    {
        //全部元からアサインしたので大丈夫
        _submit.OnClickAsObservable().Subscribe(_ =>
            {
                if (this.isReceive)
                {
                    StartCoroutine(this._parent.OnReceive(this.friend));
                }
                else
                {
                    StartCoroutine(this._parent.OnInvite(this.friend));
                }
            }).AddTo(this.gameObject);
	}

	public void UpdateItem (int count)
	{
        this.friend = UserDataRepository.Instance.friends[count];
        //トップレベルに置いてあるので問題ない
        AssetLoader.Instance.SetTextureAsObservable(this.friend.GetPartnerMaster().ImgPath, ImageSize.M, this._chara).Subscribe();
        //トップレベルに置いてあるので問題ない
        var path = this.friend.Title.ToLower().Equals("god") ? string.Format("Rank/{0}.png", this.friend.Title) : string.Format("Rank/{0}_{1}.png", this.friend.Title, this.friend.Rank);
        AssetLoader.Instance.SetTextureAsObservable(path, ImageSize.UnSpecified, this._rank).Subscribe();
        this._defCard.SetImformation(this.friend.GetLeaderCardMaster());
        this._name.text = this.friend.Name;
        // Best fit is turned on only for titles longer than 12 characters. The max size is capped
        // at the font size, so text can only shrink.
        this._title.resizeTextMaxSize = this._title.fontSize;
        this._title.text = this.friend.GetTitleString();
        this._title.resizeTextForBestFit = this._title.text.Length > 12;
        this._btnSwitch.Change(this.friend.IsCall ? 1 : 0);
        this.isReceive = this.friend.IsCall;
	}
}
