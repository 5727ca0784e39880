/*
 * Page data carrying the card list display type and gacha results to show.
 */
using DG.Tweening;
using MessagePack;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class CardListPageData : ReceivableDataBase
{
	public CardListPage.DisplayType displayType;
	public UserGachaResultModel[] gachaResults;
}
