/*
 * A list cell for one card. Each SetInformation overload takes a different model and stores it. It
 * then calls Show, which records the master card and display type, hides the count and new marks,
 * and starts loading the image. Next the overload turns back on the marks its model supports.
 * Finally SetDisplay makes the cell visible and sets the leader mark.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

/// <summary>
/// A card in a list: its image, the count held, and the leader and new marks.
/// </summary>
public class CardItemBase : MonoBehaviour
{
    public enum DisplayType
    {
        Unspecified,
        CardList,
        CardPowerup,
        CardPowerupList,
        CardPowerupResult,
        CardPowerupDroppable,
        DeckDetail,
        DeckEdit,
        DeckEditDroppable,
        GachaContent,
        GachaContentPickup,
        GachaResult,
    }

    [SerializeField]
    private Image _image;
    [SerializeField]
    private Text _num;
    [SerializeField]
    private GameObject _leader;
    [SerializeField]
    private GameObject _new;
    [SerializeField]
    private CanvasGroup _canvasGroup;

    protected ObservableEventTrigger _trigger;
    protected DisplayType _displayTypeCache;

    public MasterCardModel masterModel;
    public UserCardModel userModel;
    public EvolutionsCardModel evolutionsModel;
    public int evolutionsModelIndex;

    protected virtual void Start()
    {
        // Reuses an event trigger already on the object rather than adding a second one.
        _trigger = GetComponent<ObservableEventTrigger>() ?? gameObject.AddComponent<ObservableEventTrigger>();
    }

    public void SetInformation(UserCardModel model, DisplayType displayType, int leaderCardId)
    {
        userModel = model;
        Show(model.GetCardMaster(), displayType);
        ShowNum(model.Num);
        SetDisplay(true, leaderCardId);
    }

    public void SetInformation(MasterCardModel model, DisplayType displayType, bool isDisableButton)
    {
        Show(model, displayType);
        SetDisplay(true, 0);
    }

    public void SetInformation(UserGachaResultModel model, DisplayType displayType)
    {
        Show(model.GetCardMaster(), displayType);
        // The new mark shows only when New is exactly 1.
        _new.SetActive(model.New == 1);
        SetDisplay(true, 0);
    }

    public void SetInformation(EvolutionsCardModel model, int index, DisplayType displayType)
    {
        evolutionsModelIndex = index;
        // After keeping the index, this resolves to the two-argument EvolutionsCardModel overload
        // below.
        SetInformation(model, displayType);
    }

    public void SetInformation(EvolutionsCardModel model, DisplayType displayType)
    {
        evolutionsModel = model;
        Show(model.GetCardMaster(), displayType);
        ShowNum(model.Num);
        SetDisplay(true, 0);
    }

    /// <summary>
    /// Hides the card while it is carried elsewhere; the leader mark shows on the leader card.
    /// </summary>
    protected virtual void SetDisplay(bool enable, int leaderCardId)
    {
        // Alpha 0 hides the card but keeps its place in the layout.
        _canvasGroup.alpha = enable ? 1f : 0f;
        // Compares against the master card that Show just stored, so SetDisplay must come after
        // Show. Callers with no leader pass 0.
        _leader.SetActive(masterModel != null && masterModel.CardId == leaderCardId);
    }

    private void Show(MasterCardModel model, DisplayType displayType)
    {
        masterModel = model;
        _displayTypeCache = displayType;
        // The count and new marks start hidden on every call, so a reused cell drops the marks of
        // its last card.
        _num.gameObject.SetActive(false);
        _new.SetActive(false);
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(model.ImgPath, ImageSize.M, _image).Subscribe();
    }

    private void ShowNum(int num)
    {
        _num.gameObject.SetActive(true);
        // A count of 3 shows as "×3".
        _num.text = "×" + num;
    }
}
