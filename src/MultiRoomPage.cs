/*
 * Runs the multiplayer page that has two modes, Room and Friend; the page data received through
 * SetReceivableData chooses the mode. OnPreShow loads commons and the chosen mode's match status
 * into the shared UserDataRepository. In Friend mode it also loads the friend list and the pending
 * invitations. OnShowStart then fills the profile and switches the content panels. Room-mode
 * buttons copy, share or start a match with the typed room ID, and OnInvite and OnReceive start a
 * friend match with a given friend. Each attempt opens a MultiMatchingDialog, and BattleStarter's
 * result goes to a callback that shows a missing-room or timeout dialog, retries, or marks success
 * and calls PhotonManager.OnRpcReady.
 */
using Battle;
using Battle.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

/// <summary>
/// Besides the page lifecycle overrides, the interface members supply the title, subtitle, help
/// link, back action and a fixed red background, and accept the display mode.
/// </summary>
public class MultiRoomPage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBackButton, IBgEffect, IDataReceiver
{
	#region Enum
	/// <summary>
	/// Picks which content panel is shown and which status endpoint OnPreShow queries; RefreshUI
	/// treats any value other than Room as the friend panel.
	/// </summary>
	public enum DisplayType
	{
		Room = 0,
		Friend = 1,
	}
	#endregion

	#region SerializeField
	[SerializeField]
	Button _changePartner, _changeDeck, _copy, _line, _twitter, _start;
	[SerializeField]
	ReuseProfile _profile;
	[SerializeField]
	GameObject _roomContent, _friendContent;
	#endregion

	#region Property
	/// <summary>
	/// Assigned only in SetReceivableData; if no data arrives it keeps its default of 0, which is
	/// Room.
	/// </summary>
	DisplayType _displayType;
	/// <summary>
	/// Chosen in OnPreShow after the status request succeeds and passed to _profile in OnShowStart;
	/// if OnPreShow stops on an error, the previous value is kept.
	/// </summary>
	ReuseProfile.ProfileType statusDiaplayType;
	#endregion

	#region field
	/// <summary>
	/// Matching dialog of the latest attempt; the result callbacks call MatchingSuccess on it, so
	/// it must be assigned before BattleStarter reports success.
	/// </summary>
	MultiMatchingDialog _matchingDialog;
	#endregion

	#region Scroll
	[SerializeField]
	InfiniteScrollEx _scroll;
	[SerializeField]
	Text _noFollower;
	#endregion

	#region Battle
	/// <summary>
	/// Friend of the latest invite or receive, kept so a timeout retry can pass the same friend to
	/// the reconnect method.
	/// </summary>
	UserFriendModel friendModel;
	#endregion

	#region RoomMatch
	[SerializeField]
	InputField _roomId;
	#endregion

	#region UnityMessage
	private void Start()
	{
		// Every subscription here is added to this GameObject with AddTo, so UniRx disposes it
		// when the object is destroyed.
		_changePartner.OnClickAsObservable()
			.Subscribe(_ =>
			{
				UIManager.Instance.ShowPage(Page.SoloPartner, true);
			})
			.AddTo(gameObject);

		_changeDeck.OnClickAsObservable()
			.Subscribe(_ =>
			{
				UIManager.Instance.ShowPage(Page.DeckTop, true);
			})
			.AddTo(gameObject);

		_copy.OnClickAsObservable()
		.Subscribe(_ =>
		{
			// Copy silently ignores an empty room ID, while the share and start buttons show the
			// empty-ID dialog instead.
			if (_roomId.text.Length == 0)
				return;

			OnCopy();
		})
		.AddTo(gameObject);

		_line.OnClickAsObservable()
			.Subscribe(_ =>
			{
				if (_roomId.text.Length == 0)
				{
					StartCoroutine(ShowSingleDialog());
				}
				else
				{
					// The localized template gets the room ID as {0}; building a Uri and reading
					// AbsoluteUri percent-escapes characters such as spaces before LINE's
					// text-share link is opened.
					var text = string.Format(LangaugeManager.Instance.LocalizeText("Multi_LineShareText"), _roomId.text);
					var uri = new Uri(string.Format("http://line.me/R/msg/text/?{0}", text));
					Application.OpenURL(uri.AbsoluteUri);
				}
			})
			.AddTo(gameObject);

		_twitter.OnClickAsObservable()
			.Subscribe(_ =>
			{
				if (_roomId.text.Length == 0)
				{
					StartCoroutine(ShowSingleDialog());
				}
				else
				{
					var text = String.Format(LangaugeManager.Instance.LocalizeText("Multi_TwitterShareText"), _roomId.text);
					var ht = LangaugeManager.Instance.LocalizeText("Multi_TwitterHashtags");
					print(text);
					// The share text and the localized hashtag list become the text and hashtags
					// query values, escaped by Uri in the same way as the LINE link.
					var uri = new Uri(string.Format("http://twitter.com/share?&text={0}&hashtags={1}", text, ht));
					Application.OpenURL(uri.AbsoluteUri);
				}
			})
			.AddTo(gameObject);

		_start.OnClickAsObservable()
			.Subscribe(_ =>
			{
				// A match starts only with a non-empty room ID, which OnStart passes as typed to
				// CreateRoomMatchBattleRoom.
				if (_roomId.text.Length == 0)
					StartCoroutine(ShowSingleDialog());
				else
					StartCoroutine(OnStart());
			})
			.AddTo(gameObject);
	}
	#endregion

	/// <summary>
	/// Shows a single dialog with a fixed message about the missing room ID, waits for the user's
	/// decision, then calls HideDialog.
	/// </summary>
	IEnumerator ShowSingleDialog()
	{
		var dialog = UIManager.Instance.ShowDialog(Dialog.Single, new SingleDialogData
		{
			text = "ルームIDが入力されていません。"
		});

		yield return dialog.WaitForDecide();

		UIManager.Instance.HideDialog();
	}

	/// <summary>
	/// Exactly one of the two panels is active. Each showing in Room mode clears the ID field, and
	/// Friend mode rebuilds the filtered list from the friends loaded in OnPreShow.
	/// </summary>
	void RefreshUI()
	{
		_roomContent.SetActive(_displayType == DisplayType.Room);
		_friendContent.SetActive(_displayType != DisplayType.Room);

		switch (_displayType)
		{
			case DisplayType.Room:
				_roomId.text = string.Empty;
				break;
			case DisplayType.Friend:
				{
					DisplayFriendList();
				}
				break;
			default: break;
		}
	}

	#region #フレンドバトルコールバック

	/// <summary>
	/// Clears IsCall on every cached friend, then sets it for each friend whose PlayerId is in
	/// invitingFriendPlayerIds. IDs with no cached friend are skipped, and playingFriendModels is
	/// not read. DisplayFriendList uses IsCall to keep these friends visible.
	/// </summary>
	void GetPlayingFriendCallback(UserFriendModel[] playingFriendModels, string[] invitingFriendPlayerIds)
	{
		//　呼出フラグをOff
		foreach (var friendModel in SingletonMonoBehaviour<UserDataRepository>.Instance.friends)
		{
			friendModel.IsCall = false;
		}

		// 招待中のフレンドがいたら呼出フラグをTrue
		foreach (var playerId in invitingFriendPlayerIds)
		{
			var model = SingletonMonoBehaviour<UserDataRepository>.Instance.friends.FirstOrDefault(x => x.PlayerId == playerId);

			if (model != null)
				model.IsCall = true;
		}
	}

	#endregion

	#region PagePresenter

	/// <summary>
	/// A request that reports an error shows the error dialog and ends the coroutine, so the data
	/// that later requests would load is not set. The result flags set here are cleared in
	/// OnHideStart.
	/// </summary>
	public override IEnumerator OnPreShow()
	{
		SingletonMonoBehaviour<UserDataRepository>.Instance.ResetResultData();

		var api = ObservableClient.Get<CommonResponse>("commons");

		yield return api;

		if (api.HasError)
		{
			yield return ObservableClient.DialogHandler(api);
			yield break;
		}

		SingletonMonoBehaviour<UserDataRepository>.Instance.common = api.Result.Commons;

		// Only Room and Friend trigger a status request; any other value loads commons alone.
		switch (_displayType)
		{
			case DisplayType.Room:
				{
					SingletonMonoBehaviour<UserDataRepository>.Instance.isRoomMatchResult = true;

					var roomMatchApi = ObservableClient.Get<MultiRoomMatchStatusResponse>("multibattle/roommatch/status/");
					yield return roomMatchApi;

					if (roomMatchApi.HasError)
					{
						yield return ObservableClient.DialogHandler(roomMatchApi);
						yield break;
					}

					SingletonMonoBehaviour<UserDataRepository>.Instance.multiStatusModel = roomMatchApi.Result.Status;
					statusDiaplayType = ReuseProfile.ProfileType.RoomMatch;
				}
				break;
			case DisplayType.Friend:
				{
					SingletonMonoBehaviour<UserDataRepository>.Instance.isFriendMatchResult = true;

					var friendMatchApi = ObservableClient.Get<MultiFriendMatchStatusResponse>("multibattle/friendmatch/status/");
					yield return friendMatchApi;

					if (friendMatchApi.HasError)
					{
						yield return ObservableClient.DialogHandler(friendMatchApi);
						yield break;
					}

					SingletonMonoBehaviour<UserDataRepository>.Instance.multiStatusModel = friendMatchApi.Result.Status;
					statusDiaplayType = ReuseProfile.ProfileType.FriendMatch;

					var friendApi = ObservableClient.Get<FriendResponse>("friends");
					yield return friendApi;

					SingletonMonoBehaviour<UserDataRepository>.Instance.friends = friendApi.Result.Friends;

					// GetPlayingFriendCallback receives the inviting player IDs and sets IsCall on
					// the matching friends for the list that OnShowStart builds.
					yield return BattleStarter.Instance.GetPlayingFriend(GetPlayingFriendCallback);
				}
				break;
		}
	}

	/// <summary>
	/// Runs after OnPreShow, so the profile gets the status type chosen there and RefreshUI works
	/// on the freshly loaded friends.
	/// </summary>
	protected override void OnShowStart()
	{
		base.OnShowStart();
		_profile.SetInformation(statusDiaplayType);
		RefreshUI();
	}

	/// <summary>
	/// Clears both match-result flags, which OnPreShow and MultiTopPage's buttons set.
	/// </summary>
	protected override void OnHideStart()
	{
		base.OnHideStart();
		SingletonMonoBehaviour<UserDataRepository>.Instance.isRoomMatchResult = false;
		SingletonMonoBehaviour<UserDataRepository>.Instance.isFriendMatchResult = false;
	}

	#endregion

	#region IRightNavigationParts

	public string GetTitle()
	{
		return LangaugeManager.Instance.LocalizeText("Title_Multi");
	}

	#endregion

	#region IHelpParts

	/// <summary>
	/// Each mode opens its own anchor of the multi help page; any other value opens nothing.
	/// </summary>
	public void OnHelp()
	{
		switch (_displayType)
		{
			case DisplayType.Room:
				Application.OpenURL("http://help.example/webview/help/multi.html#sub04");
				break;

			case DisplayType.Friend:
				Application.OpenURL("http://help.example/webview/help/multi.html#sub03");
				break;
		}
	}

	#endregion

	#region ILowerSubTitleParts

	/// <summary>
	/// Any mode other than Room gets the friend-match subtitle.
	/// </summary>
	public string GetSubTitle()
	{
		return _displayType == DisplayType.Room ?
			LangaugeManager.Instance.LocalizeText("SubTitle_MatchRoom") :
			LangaugeManager.Instance.LocalizeText("SubTitle_MatchFriend");
	}

	#endregion

	#region IBackButton

	public void OnBack()
	{
		UIManager.Instance.HidePage();
	}

	#endregion

	#region IBgEffect

	BgEffectParts.ColorCategory IBgEffect.GetBgColor()
	{
		return BgEffectParts.ColorCategory.Red;
	}

	#endregion

	#region IDataReceiver

	/// <summary>
	/// The 'as' cast gives null for data of another type, and reading displayType from that null
	/// throws NullReferenceException.
	/// </summary>
	void IDataReceiver.SetReceivableData(ReceivableDataBase data)
	{
		_displayType = (data as MultiRoomPageData).displayType;
	}

	#endregion

	#region Scroll
	/// <summary>
	/// Keeps friends whose user level is at least 5 and whom IsDisplayFollower allows, plus any
	/// friend with IsCall set, because &amp;&amp; binds tighter than ||. For example, a level-3
	/// friend with IsCall true stays, but a level-7 friend with IsDisplayFollower false and IsCall
	/// false is dropped.
	/// </summary>
	private void DisplayFriendList()
	{
		var friends = SingletonMonoBehaviour<UserDataRepository>.Instance.friends.Where(f => f.GetUserLevelMaster().Level >= 5 && f.IsDisplayFollower() || f.IsCall).ToArray();

		_noFollower.gameObject.SetActive(friends.Length == 0);
		_noFollower.text = LangaugeManager.Instance.LocalizeText("FriendStatus_NoFollower");

		// The filtered array replaces the repository's friends, so that list matches the count
		// given to RefreshItems.
		SingletonMonoBehaviour<UserDataRepository>.Instance.friends = friends;
		_scroll.RefreshItems(friends.Length);
		_scroll.ResetNormalizedPosition();
	}
	#endregion

	#region FriendMatch

	/// <summary>
	/// Sends the call request for the friend while a guard and a loading indicator are held; both
	/// are disposed once the request finishes. On error the error dialog ends the attempt.
	/// Otherwise the friend-mode matching dialog opens and BattleStarter creates the friend room,
	/// with the result going to InviteBattleCallback.
	/// </summary>
	public IEnumerator OnInvite(UserFriendModel friend)
	{
		friendModel = friend;
		var api = ObservableClient.Get<FriendResponse>($"friends/call/{friend.PlayerId}");

		using (GetGuardDisposable())
		{
			using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
			{
				yield return api;
			}
		}

		if (api.HasError)
		{
			yield return ObservableClient.DialogHandler(api);
			yield break;
		}

		_matchingDialog = (MultiMatchingDialog)UIManager.Instance.ShowDialog(Dialog.MultiMatching);
		_matchingDialog._matchingType = MultiMatchingDialog.MatchingType.FriendMatch;

		yield return BattleStarter.Instance.CreateFriendMatchBattleRoom(friend.PlayerId, InviteBattleCallback);
	}

	/// <summary>
	/// Passes OnInvite as the retry action, so a timeout answered Yes sends a fresh call request
	/// for the same friend.
	/// </summary>
	IEnumerator InviteBattleCallback(BattleStarter.ResultMatching resultMatching, int partnerId, int leaderCardId, string costumePath)
	{
		yield return StartFriendMatchBattle(resultMatching, partnerId, leaderCardId, costumePath, OnInvite);
	}

	/// <summary>
	/// Unlike OnInvite, it sends no call request: it opens the matching dialog first, then calls
	/// ReceiveFriendMatchBattle with the friend's PlayerId and InviteBattleCallback.
	/// </summary>
	public IEnumerator OnReceive(UserFriendModel friend)
	{
		friendModel = friend;
		_matchingDialog = (MultiMatchingDialog)UIManager.Instance.ShowDialog(Dialog.MultiMatching);
		_matchingDialog._matchingType = MultiMatchingDialog.MatchingType.FriendMatch;

		yield return BattleStarter.Instance.ReceiveFriendMatchBattle(friend.PlayerId, InviteBattleCallback);
	}

	/// <summary>
	/// Forwards to StartFriendMatchBattle with OnReceive as the retry action.
	/// </summary>
	IEnumerator ReceiveBattleCallback(BattleStarter.ResultMatching resultMatching, int partnerId, string costumePath, int leaderCardId)
	{
		yield return StartFriendMatchBattle(resultMatching, partnerId, leaderCardId, costumePath, OnReceive);
	}

	/// <summary>
	/// NoRoom and unrecognised results call HideDialog and end; NoRoom then also waits on a
	/// missing-room dialog. TimeOut hides the dialog, shows the timeout dialog and, if the answer
	/// is Yes, runs Reconnect with friendModel. Only Success keeps the matching dialog and passes
	/// it the partner, leader card and costume.
	/// </summary>
	IEnumerator StartFriendMatchBattle(BattleStarter.ResultMatching resultMatching, int partnerId, int leaderCardId, string costumePath, Func<UserFriendModel, IEnumerator> Reconnect)
	{
		switch (resultMatching)
		{
			case BattleStarter.ResultMatching.NoRoom:
				UIManager.Instance.HideDialog();
				var noRoomDialog = UIManager.Instance.ShowDialog(Dialog.MultiMissingRoom);
				yield return noRoomDialog.WaitForDecide();
				yield break;

			case BattleStarter.ResultMatching.TimeOut:
				UIManager.Instance.HideDialog();
				var dialog = UIManager.Instance.ShowDialog(Dialog.MultiTimeout);
				yield return dialog.WaitForDecide();
				if (dialog.decisionType == DecisionType.Yes)
				{
					yield return Reconnect(friendModel);
				}
				yield break;

			case BattleStarter.ResultMatching.Success:
				_matchingDialog.MatchingSuccess(partnerId, leaderCardId, costumePath);
				break;

			default:
				UIManager.Instance.HideDialog();
				yield break;
		}

		// Reached only on Success: a two-second pause, then PhotonManager is told the RPC side is
		// ready.
		yield return new WaitForSeconds(2.0f);

		SingletonMonoBehaviour<PhotonManager>.Instance.OnRpcReady();
	}

	#endregion

	#region Room

	private void OnCopy()
	{
		// Only the copy button calls this, and that button checks for a non-empty room ID first.
		UniClipboard.SetText(_roomId.text);
	}

	/// <summary>
	/// Opens the room-mode matching dialog, then calls CreateRoomMatchBattleRoom with the typed ID;
	/// StartRoomMatchBattleCallback handles the result.
	/// </summary>
	IEnumerator OnStart()
	{
		_matchingDialog = (MultiMatchingDialog)UIManager.Instance.ShowDialog(Dialog.MultiMatching);
		_matchingDialog._matchingType = MultiMatchingDialog.MatchingType.RoomMatch;

		yield return BattleStarter.Instance.CreateRoomMatchBattleRoom(_roomId.text, StartRoomMatchBattleCallback);
	}

	/// <summary>
	/// Disconnects Photon, waits one second, then requests the same room ID again. No new matching
	/// dialog is opened, so the dialog from the earlier attempt receives MatchingSuccess.
	/// </summary>
	public IEnumerator ReStart()
	{
		PhotonNetwork.Disconnect();
		yield return new WaitForSeconds(1.0f);
		yield return BattleStarter.Instance.CreateRoomMatchBattleRoom(_roomId.text, StartRoomMatchBattleCallback);
		yield break;
	}

	/// <summary>
	/// Same handling as StartFriendMatchBattle, except that a timeout answered Yes retries through
	/// OnStart, which opens a new matching dialog for the same room ID.
	/// </summary>
	IEnumerator StartRoomMatchBattleCallback(BattleStarter.ResultMatching resultMatching, int partnerId, int leaderCardId, string costumePath)
	{
		switch (resultMatching)
		{
			case BattleStarter.ResultMatching.NoRoom:
				UIManager.Instance.HideDialog();
				var noRoomDialog = UIManager.Instance.ShowDialog(Dialog.MultiMissingRoom);
				yield return noRoomDialog.WaitForDecide();
				yield break;

			case BattleStarter.ResultMatching.TimeOut:
				UIManager.Instance.HideDialog();
				var dialog = UIManager.Instance.ShowDialog(Dialog.MultiTimeout);
				yield return dialog.WaitForDecide();
				if (dialog.decisionType == DecisionType.Yes)
				{
					yield return OnStart();
				}
				yield break;

			case BattleStarter.ResultMatching.Success:
				_matchingDialog.MatchingSuccess(partnerId, leaderCardId, costumePath);
				break;

			default:
				UIManager.Instance.HideDialog();
				yield break;
		}

		yield return new WaitForSeconds(2.0f);

		SingletonMonoBehaviour<PhotonManager>.Instance.OnRpcReady();
	}

	#endregion
}
