/*
 * A sleeve list row. UpdateItem loads the sleeve at the given index and its image, and the submit
 * button starts the deck dialog's ChangeSleeve coroutine on the UIManager instance with that
 * sleeve.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class CardSleeveItem : MonoBehaviour, IScrollItem
{
    [SerializeField]
    private DeckDialog dialog;
    [SerializeField]
    private RawImage _image;
    [SerializeField]
    private GameObject _select;
    [SerializeField]
    private Button _submit;

    private UserCardSleeveModel _modelCache;

    private void Start()
    {
        this._submit.OnClickAsObservable().Subscribe(_ =>
        {
            SingletonMonoBehaviour<UIManager>.Instance.StartCoroutine(this.dialog.ChangeSleeve (_modelCache));
        }).AddTo(this.gameObject);
    }

    void IScrollItem.UpdateItem (int count)
    {
        _modelCache = SingletonMonoBehaviour<UserDataRepository>.Instance.cardSleeves[count];
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable (_modelCache.GetCardSleeveMaster ().ImgPath, ImageSize.S, this._image).Subscribe();

        var deckModel = SingletonMonoBehaviour<UserDataRepository>.Instance.decks[dialog._indexCache];
        // The selection mark shows when this sleeve is the one set on the deck at the dialog's
        // stored index.
        _select.SetActive (_modelCache.SleeveId == deckModel.SleeveId);
    }
}
