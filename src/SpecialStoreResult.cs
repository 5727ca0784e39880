/*
 * Shows the item received from a box gacha purchase, together with looping star animations and a
 * particle effect. OnShow takes the first bought model, writes its name and count, and turns on
 * either the card view or the icon. It fills that view according to the item type, then starts the
 * particle. OnClose pauses and hides the particle, and OnDisable kills the star sequences, which
 * resets each star's scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UniRx;
using DG.Tweening;

public class SpecialStoreResult : MonoBehaviour
{
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private CardItemBase _cardItem;
    [SerializeField]
    private Text _itemName;
    [SerializeField]
    private ParticleSystem _particle;
    [SerializeField]
    private Transform[] _starImg;

    private Sequence sequence;

    /// <summary>
    /// Holds the star sequences built by the latest StartAnimation so that OnDisable can kill them.
    /// </summary>
    private List<Sequence> sequenceList = new List<Sequence>();

    private void OnDisable()
    {
        foreach (Sequence sequence in sequenceList)
        {
            sequence.Kill();
        }
    }

    // アニメーション開始
    private void StartAnimation()
    {
        sequenceList.Clear();

        for (int i = 0; i < _starImg.Length; i++)
        {
            Transform img = _starImg[i];
            // Staggers the stars by index: with three stars, the first waits 0.1 s, the second 0.2
            // s and the third 0.3 s.
            float delay = 0.1f * (i + 1);

            // Each sequence sets its star to scale zero on start and scales it to 1 over 0.2 s.
            // SetLoops(-1, Yoyo) repeats this forever, shrinking and growing the star, and killing
            // the sequence puts the scale back to zero.
            Sequence sq = DOTween.Sequence()
                .OnStart(() => {
                    img.localScale = new Vector3(0, 0, 1);
                })
                .SetDelay(delay)
                .AppendCallback(() => delay = UnityEngine.Random.Range(0.1f, 0.7f))
                .Append(img.DOScale(1.0f, 0.2f))
                .SetLoops(-1, LoopType.Yoyo)
                .OnKill(() => {
                    img.localScale = new Vector3(0, 0, 1);
                });

            sequenceList.Add(sq);
        }
    }

    // 表示
    public void OnShow(BoxGachaBuyModel[] _models)
    {
        StartAnimation();

        // Only the first model is displayed, and any later entries in the array are ignored.
        BoxGachaBuyModel _model = _models.FirstOrDefault();
        // Both views are hidden first and the switch turns exactly one back on, so the view from a
        // previous result does not stay visible.
        _icon.gameObject.SetActive(false);
        _cardItem.gameObject.SetActive(false);

        // アイテム名
        _itemName.text = string.Format("{0} ×{1}", _model.ItemName, _model.Num);

        // Types 1, 10 and 11 and the default case load the icon from the item type and id. Types
        // 4, 9 and 12 first look up an image path in the sleeve, costume or emote master. Type 2
        // fills the card view instead of the icon.
        switch (_model.ItemType)
        {
            // ミッション
            case 1:
                _icon.gameObject.SetActive(true);

                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_icon, _model.ItemType, _model.ItemId, ImageSize.UnSpecified)
                    .Subscribe();
                break;
            // カード
            case 2:
                _cardItem.gameObject.SetActive(true);

                var _cacheCard = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == _model.ItemId);
                // The card is shown with the CardPowerupResult display type.
                _cardItem.SetInformation(_cacheCard, CardItemBase.DisplayType.CardPowerupResult, true);
                break;
            // スリーブ
            case 4:
                _icon.gameObject.SetActive(true);

                var _cacheSleeve = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCardSleeves.FirstOrDefault(x => x.Id == _model.ItemId);

                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_cacheSleeve.ImgPath, ImageSize.L, _icon)
                    .Subscribe();
                break;
            // コスチューム
            case 9:
                _icon.gameObject.SetActive(true);

                var _cacheCostume = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartnerCostumes.FirstOrDefault(x => x.Id == _model.ItemId);

                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_cacheCostume.ImgPath, ImageSize.S, _icon)
                    .Subscribe();
                break;
            // マイアイコン
            case 10:
            // マイフレーム
            case 11:
                _icon.gameObject.SetActive(true);

                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_icon, _model.ItemType, _model.ItemId, ImageSize.UnSpecified)
                    .Subscribe();
                break;
            // エモート
            case 12:
                _icon.gameObject.SetActive(true);

                var _cacheEmote = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.FirstOrDefault(x => x.EmoteId == _model.ItemId);

                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_cacheEmote.ImgPath, ImageSize.UnSpecified, _icon)
                    .Subscribe();
                break;
            // レア素材
            default:
                _icon.gameObject.SetActive(true);

                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_icon, _model.ItemType, _model.ItemId, ImageSize.UnSpecified)
                    .Subscribe();
                break;
        }

        // The object is activated before Play is called, because a particle system on an inactive
        // object does not run; OnClose reverses both steps.
        _particle.gameObject.SetActive(true);
        _particle.Play();
    }

    // 閉じる
    public void OnClose()
    {
        _particle.Pause();
        _particle.gameObject.SetActive(false);
    }
}
