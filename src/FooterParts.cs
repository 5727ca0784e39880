/*
 * Wires the footer buttons to the UI manager: the back button's visibility follows whether a back
 * handler is set, and each button opens its page or runs that handler. Clicks are dropped while
 * the UI manager reports a change or guard. Each subscription is tied to this GameObject, so it is
 * disposed when the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// フッターパーツの親.
/// </summary>
public class FooterParts : PartsPresenter
{
    [SerializeField]
    private Button _back;
    [SerializeField]
    private Button _card;
    [SerializeField]
    private Button _shop;
    [SerializeField]
    private Button _home;
    [SerializeField]
    private Button _pack;
    [SerializeField]
    private Button _menu;

    private void Start()
    {
        // ObserveEveryValueChanged polls onBacked each frame and emits when it changes, including
        // the first value. Changes arriving while dialog back is enabled are filtered out, so the
        // button keeps its previous visibility.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<UIManager>.Instance.onBacked)
            .Where(_ => !SingletonMonoBehaviour<UIManager>.Instance.isDialogBackEnable)
            .Subscribe(x => _back.gameObject.SetActive(x != null))
            .AddTo(this.gameObject);

        // Invokes whatever handler is set at click time, not the one seen when visibility last
        // changed.
        _back.OnClickAsObservable()
            .Where(_ => !SingletonMonoBehaviour<UIManager>.Instance.isUIChangingOrGuarding)
            .Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.onBacked())
            .AddTo(this.gameObject);

        _card.OnClickAsObservable()
            .Where(_ => !SingletonMonoBehaviour<UIManager>.Instance.isUIChangingOrGuarding)
            .Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.CardTop))
            .AddTo(this.gameObject);

        _shop.OnClickAsObservable()
            .Where(_ => !SingletonMonoBehaviour<UIManager>.Instance.isUIChangingOrGuarding)
            .Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.ShopTop))
            .AddTo(this.gameObject);

        _home.OnClickAsObservable()
            .Where(_ => !SingletonMonoBehaviour<UIManager>.Instance.isUIChangingOrGuarding)
            .Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.Home))
            .AddTo(this.gameObject);

        // Opens the gacha top page in its Gacha display mode.
        _pack.OnClickAsObservable()
            .Where(_ => !SingletonMonoBehaviour<UIManager>.Instance.isUIChangingOrGuarding)
            .Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.GachaTop, false, new GachaTopPageData { displayType = GachaTopPage.DisplayType.Gacha }))
            .AddTo(this.gameObject);

        _menu.OnClickAsObservable()
            .Where(_ => !SingletonMonoBehaviour<UIManager>.Instance.isUIChangingOrGuarding)
            .Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MenuTop))
            .AddTo(this.gameObject);
    }
}
