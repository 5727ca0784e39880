/*
 * Shows a detail dialog for one item chosen by type and id. SetReceivableData stores the id and
 * type, and OnShowStart looks the item up in master data, sets the title and starts loading its
 * image. Type 4 is read from the card sleeve master and drawn into the RawImage, and type 12 is
 * read from the emote master and drawn into the Image. OnHideComplete puts the default sprite back
 * on the Image, and both the close button and the back button hide the dialog through UIManager.
 */
using System;
using UniRx;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SleeveDetailDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private RawImage texture;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Sprite _default;
    [SerializeField]
    private Text _title;
    [SerializeField]
    private Button _cancel;

    /// <summary>
    /// Both fields are filled by SetReceivableData and read by OnShowStart, so the data must arrive
    /// before the dialog is shown.
    /// </summary>
    private int itemId;
    private int itemType;

    private void Start()
    {
        _cancel.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnCancel();
            }).AddTo(this.gameObject);
    }

    private void OnCancel()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
    }

    // 表示開始 
    protected override void OnShowStart()
    {
        base.OnShowStart();

        // Any other type leaves the title and both image views as they were.
        switch(itemType)
        {
            // スリーブ
            case 4:
                texture.gameObject.SetActive(true);
                image.gameObject.SetActive(false);

                MasterCardSleeveModel sleeve = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCardSleeves.FirstOrDefault(x => x.Id == itemId);

                _title.text = string.Format("{0}", sleeve.Name);

                // The subscription is not kept, so the image appears whenever the load completes.
                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(sleeve.ImgPath, ImageSize.L, texture)
                    .Subscribe();
                break;
                // エモート
            case 12:
                texture.gameObject.SetActive(false);
                image.gameObject.SetActive(true);

                _title.text = string.Format("エモート");

                MasterEmoteModel emote = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.FirstOrDefault(x => x.EmoteId == itemId);

                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(emote.ImgPath, ImageSize.UnSpecified, image)
                    .Subscribe();
                break;
        }
    }

    // 表示終了
    protected override void OnHideComplete()
    {
        base.OnHideComplete();
        
        // Restores the default sprite so a later show does not start from the last loaded image.
        image.sprite = _default;
    }

    // UI前後
    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        itemId = (data as SleeveDetailDialogData).itemId;
        itemType = (data as SleeveDetailDialogData).itemType;
    }
}
