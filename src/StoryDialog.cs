/*
 * Confirms the start of a story quest, showing its name and images for either a user quest or a
 * partner quest. SetReceivableData keeps the StoryDialogData, and OnShowStart reads from it, using
 * questModel when present and partnerQuestModel otherwise. The battle button sets the decision to
 * Yes. Cancel, back and deck edit set it to No, and deck edit also opens the deck edit page for
 * the user's current deck.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// When both models are set, questModel is used; when neither is set, OnShowStart changes nothing
/// on screen.
/// </summary>
public class StoryDialogData : ReceivableDataBase
{
    public UserQuestModel questModel;
    public UserPartnerQuestModel partnerQuestModel;
}

public class StoryDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private Button _deckEdit;
    [SerializeField]
    private Button _battleStart;
    [SerializeField]
    private Text _title;
    [SerializeField]
    private Image _item;
    [SerializeField]
    private Image _leftC;
    [SerializeField]
    private Image _rightC;
    [SerializeField]
    private Image _leftName;
    [SerializeField]
    private Image _rightName;

    /// <summary>
    /// Set in SetReceivableData and read by OnShowStart, so the data must be set before the dialog
    /// shows.
    /// </summary>
    private StoryDialogData _dataCache;

    // 初期化
    private void Start()
    {
        _cancel.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnCancel();
            }).AddTo(this.gameObject);

        _deckEdit.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnDeckEdit();
            }).AddTo(this.gameObject);

        _battleStart.OnClickAsObservable()
            .Subscribe(_ =>
            {
                _decisionType = DecisionType.Yes;
            }).AddTo(this.gameObject);
    }

    // キャンセル
    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    // デッキ編集にいく
    private void OnDeckEdit()
    {
        // The decision is set to No before the page opens, so this dialog resolves as a cancel
        // rather than a battle start.
        _decisionType = DecisionType.No;

        // Finds the deck whose DeckId matches common.DeckId, and First throws
        // InvalidOperationException if none matches. IndexOf then gives its position; for example,
        // a match at position 2 produces deckIndex 2 for the page.
        UserDeckModel internalModel = SingletonMonoBehaviour<UserDataRepository>.Instance.decks.First(x => x.DeckId == SingletonMonoBehaviour<UserDataRepository>.Instance.common.DeckId);
        int index = Array.IndexOf(SingletonMonoBehaviour<UserDataRepository>.Instance.decks, internalModel);
        
        var _dataPage = new DeckEditPageData
        {
            deckIndex = index
        };

        SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.DeckEdit, true, _dataPage);
    }

    // 表示開始
    protected override void OnShowStart()
    {
        base.OnShowStart();

        if (_dataCache.questModel != null)
        {
            _title.text = _dataCache.questModel.GetQuestMaster().Name;

            // The item image comes from the quest model itself. The two portraits, loaded at size
            // M, and the two name images come from GetQuestMaster.
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_dataCache.questModel.ImgPath, ImageSize.UnSpecified, _item)
                .Subscribe();
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_dataCache.questModel.GetQuestMaster().UserImgPath, ImageSize.M, _leftC)
                .Subscribe();
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_dataCache.questModel.GetQuestMaster().EnemyImgPath, ImageSize.M, _rightC)
                .Subscribe();
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_dataCache.questModel.GetQuestMaster().UserNameImgPath, ImageSize.UnSpecified, _leftName)
                .Subscribe();
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_dataCache.questModel.GetQuestMaster().EnemyNameImgPath, ImageSize.UnSpecified, _rightName)
                .Subscribe();
        }
        else if (_dataCache.partnerQuestModel != null)
        {
            // Same layout as the branch above, with every value taken from the partner quest model
            // and its master.
            _title.text = _dataCache.partnerQuestModel.GetQuestMaster().Name;

            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_dataCache.partnerQuestModel.ImgPath, ImageSize.UnSpecified, _item)
                .Subscribe();
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_dataCache.partnerQuestModel.GetQuestMaster().UserImgPath, ImageSize.M, _leftC)
                .Subscribe();
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_dataCache.partnerQuestModel.GetQuestMaster().EnemyImgPath, ImageSize.M, _rightC)
                .Subscribe();
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_dataCache.partnerQuestModel.GetQuestMaster().UserNameImgPath, ImageSize.UnSpecified, _leftName)
                .Subscribe();
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_dataCache.partnerQuestModel.GetQuestMaster().EnemyNameImgPath, ImageSize.UnSpecified, _rightName)
                .Subscribe();
        }
    }

    // UI前後
    void IBackButton.OnBack()
    {
        // The back button resolves the dialog as No, the same as the cancel button.
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _dataCache = data as StoryDialogData;
    }
}
