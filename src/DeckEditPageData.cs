/*
 * Carries the deck index DeckDetailPage passes when opening the DeckEdit page.
 */
using UniRx;
using UniRx.Triggers;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DeckEditPageData : ReceivableDataBase
{
    public int deckIndex;
}
