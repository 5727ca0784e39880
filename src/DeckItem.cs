/*
 * A deck list row. UpdateItem stores the deck index and shows the in-use mark, the deck name and
 * the sleeve. The two buttons open either the deck dialog or the deck detail page for that same
 * index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class DeckItem : MonoBehaviour, IScrollItem
{
    [SerializeField]
    private Button _setup;
    [SerializeField]
    private Button _detail;
    [SerializeField]
    private Text _deckText;
    [SerializeField]
    private Text _cardSleeveText;
    [SerializeField]
    private Image _cardSleeveImage;
    [SerializeField]
    private GameObject _use;
    /// <summary>
    /// Set by UpdateItem and read by both buttons, so they act on whichever deck this row last
    /// displayed.
    /// </summary>
    private int _indexCache;

	private void Start ()
    {
        this._setup.OnClickAsObservable().Subscribe(_ => {
            this.StartCoroutine(this.OnSetUpTask ());
        }).AddTo(this.gameObject);
        this._detail.OnClickAsObservable().Subscribe(_ => {
            this.OnDetail ();
        }).AddTo(this.gameObject);
	}

    private IEnumerator OnSetUpTask ()
    {
        // Waits until the deck dialog reports a decision, then hides it.
        yield return SingletonMonoBehaviour<UIManager>.Instance.ShowDialog (Dialog.Deck,
            new DeckDialogData () {
                deckIndex = _indexCache
            }, false).WaitForDecide ();

        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

        // Reloads the sleeve name and image, since the dialog can change the deck's sleeve.
        this.DisplaySleeve ();
    }

    private void OnDetail ()
    {
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage (Page.DeckDetail, true, new DeckDetailPageData () {deckIndex = this._indexCache});
    }

    private void DisplaySleeve ()
    {
        var masterCardSleeve = SingletonMonoBehaviour<UserDataRepository>.Instance.decks [_indexCache].GetUserCardSleeveModel ().GetCardSleeveMaster ();
        _cardSleeveText.text = masterCardSleeve.Name;
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable (masterCardSleeve.ImgPath, ImageSize.S, this._cardSleeveImage).Subscribe();
    }

    public void UpdateItem (int count)
    {
        _indexCache = count;
        var deckModel = SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache];
        // The in-use mark appears only for the deck whose id matches the user's common deck id.
        _use.SetActive (SingletonMonoBehaviour<UserDataRepository>.Instance.common.DeckId == deckModel.DeckId);
        this._deckText.text = deckModel.Name;
        this.DisplaySleeve ();
    }
}
