/*
 * Base MonoBehaviour with shared navigation helpers that drive the UIManager, MasterDataRepository
 * and UserDataRepository singletons. OnClickItemDetail opens a detail dialog chosen by numeric
 * item type. Link is a coroutine that sends a link string either to the OS URL handler or to an
 * in-game page, fetching gacha data first when a specific gacha is requested. ChangeSceneTitle
 * shows a message, waits for the player's decision, then reloads the Title scene.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UniRx;

public class MonoBehaviourBase : MonoBehaviour
{
	/// <summary>
	/// 各コンテンツの詳細画面へと移動する（その他はリンク）
	/// </summary>
	public virtual void OnClickItemDetail(int itemType, int itemId)
	{
		// Item types other than 2, 4, 6 and 12 fall through without any action.
		switch (itemType)
		{
			// カード情報
			case 2:
				var card = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == itemId);
				// The chosen card's id is written as the only pickup entry of the displayed gacha
				// before the dialog opens.
				SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.PickupCards = new System.Int32[] { card.CardId };
				SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(
					Dialog.CardDetail,
					new CardDetailDialogData()
					{
						displayType = CardItemBase.DisplayType.GachaContentPickup,
						cardMaster = card
					});
				break;

			// スリーブ情報
			case 4:
			// Types 4 and 12 share the sleeve dialog, and itemType is passed through so the dialog
			// receives which one it was.
			case 12:
				SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(
					Dialog.SleeveDetail,
					new SleeveDetailDialogData()
					{
						itemId = itemId,
						itemType = itemType
					});
				break;

			// 称号情報
			case 6:
				// For type 6 the itemId is treated as a reward group id, and every title in that
				// group is shown together.
				var rewardGroupId = itemId;
				var titleList = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterTitles.Where(x => x.RewardGroupId == rewardGroupId);
				SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.RewardDetail, new RewardDetailDialogData() { models = titleList.ToArray() });
				break;
		}
	}

	public virtual IEnumerator Link(string type, int contentId)
    {
        // Any type starting with "http" is opened as a URL, and contentId is ignored.
        if (type.StartsWith("http"))
        {
            Application.OpenURL(type);
        }
        else
        {
        // Matching is case-insensitive via ToLower, and unrecognized names do nothing.
        switch (type.ToLower())
        {
            case "gacha":
                // A contentId of 0 means the gacha top page; any other value targets one gacha by
                // ProductId.
                if (contentId == 0)
                {
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.GachaTop);
                }
                else
                {
                    var apiGacha = ObservableClient.Get<GachaResponse>("gachas?embed=items,currencies");
                    // Yielding the request suspends the coroutine until the response arrives, so
                    // Result is filled by the next line.
                    yield return apiGacha;

                    // Gachas, currencies and items in the user repository are all replaced from
                    // this single response.
                    SingletonMonoBehaviour <UserDataRepository>.Instance.gachas = apiGacha.Result.Gachas;
                    SingletonMonoBehaviour <UserDataRepository>.Instance.currencies = apiGacha.Result.Currencies;
                    SingletonMonoBehaviour <UserDataRepository>.Instance.items = apiGacha.Result.Items;

                        // If no gacha has this ProductId, gachaModel is passed as null.
                        var content = SingletonMonoBehaviour<UserDataRepository>.Instance.gachas.Where(g => g.ProductId == contentId).FirstOrDefault();
                        SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.GachaContent, true,
                            new GachaContentPageData() { gachaModel = content });
                    }
                    break;

                // ショップ
                case "shop":
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.ShopTop);
                    break;
                // 協力バトル
                case "multi":
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MultiTop);
                    break;
                // 特殊ショップ
                case "store":
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SpecialStore);
                    break;
                // ソロメインストーリー
                case "main_story":
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloMainStory);
                    break;
                // ソロ記憶の片道
                case "partner_story":
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloPartnerStory);
                    break;
                // 盃のレッスン
                case "partner":
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloPartner);
                    break;
                // ソロレッスンのページ
                case "lesson":
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloLesson);
                    break;
                // デッキ編成
                case "deck":
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.DeckTop);
                    break;
                // プレイヤー情報
                case "profile":
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.Profile);
                    break;
                // フリーバトル
                case "ai_battle":
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloAiBattle);
                    break;
            }
        }
    }

	/// <summary>
	/// エラーメッセージを表示し、OKを選択したらタイトルへ遷移する。
	/// </summary>
	public System.Collections.IEnumerator ChangeSceneTitle(string msg, int erroeCode = 0)
	{
		var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Single, new SingleDialogData()
		{
			text 		= msg,
			errorCode 	= erroeCode
		}, false);

		// Blocks until the player confirms the dialog.
		yield return dialog.WaitForDecide();

		// The dialog is hidden before the Title scene loads.
		SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
		SceneManager.LoadScene(Scene.Title.ToString());
	}
}
