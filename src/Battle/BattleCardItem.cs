using System;
using System.Collections;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// One card of the battle. In the hand it is a card on the UI layer; on a trigger slot it lies
    /// on the field layer; on an attack slot it is hidden and its summon object stands there.
    /// Both layers share world coordinates, so a card changes camera by changing layer.
    /// </summary>
    public class BattleCardItem : MonoBehaviour
    {
        static readonly Vector3 BackRotation = new Vector3(0f, 180f, 0f);

        [SerializeField]
        private SpriteRenderer _image;
        [SerializeField]
        private SpriteRenderer _sleeve;
        [SerializeField]
        private Text _cost;
        [SerializeField]
        private Text _power;
        [SerializeField]
        private GameObject _selectFrame;
        [SerializeField]
        private GameObject _selector;
        [SerializeField]
        private BattleSummonItem _summonPrefab;

        public long selectId;
        public bool isSelf;
        public bool isActionFlag;
        public bool isToken;
        public bool isSelect;
        public bool isDrag;
        public CardLocate locate;

        public BattleSummonItem summon { get; private set; }

        private MasterCardModel masterCard;
        private int cost;
        private int power;

        public void SetStatus(int cost, int power)
        {
            this.cost = cost;
            this.power = power;
            _cost.text = cost.ToString();
            _power.text = power.ToString();
        }

        public int GetCost()
        {
            return cost;
        }

        public int GetPower()
        {
            return power;
        }

        public int GetRarity()
        {
            return masterCard.Rarity;
        }

        public void SetMasterData(MasterCardModel masterCard)
        {
            this.masterCard = masterCard;
        }

        public MasterCardModel GetMasterCard()
        {
            return masterCard;
        }

        /// <summary>
        /// Only the cost and power are shown on the card; other parameters change nothing here.
        /// </summary>
        public void StatusChange(string parameter, int after)
        {
            switch (parameter)
            {
                case "cost":
                    SetStatus(after, power);
                    break;
                case "power":
                    SetStatus(cost, after);
                    break;
            }
        }

        /// <summary>
        /// Loads the face from the card master and the back from the owner's sleeve.
        /// </summary>
        public void SetTexture(PlayerData playerData)
        {
            LoadTexture(playerData).Subscribe();
        }

        public IEnumerator SetTextureCoroutine(PlayerData playerData, bool waitForLoad)
        {
            if (waitForLoad)
            {
                yield return LoadTexture(playerData).StartAsCoroutine();
            }
            else
            {
                SetTexture(playerData);
            }
        }

        private IObservable<Unit> LoadTexture(PlayerData playerData)
        {
            var loader = SingletonMonoBehaviour<AssetLoader>.Instance;
            return loader.SetTextureAsObservable(masterCard.ImgPath, ImageSize.M, _image)
                .Concat(loader.SetTextureAsObservable(playerData.sleevePath, ImageSize.M, _sleeve));
        }

        /// <summary>
        /// Readies the card to come into the hand: shown on the UI layer, face down on its side's deck.
        /// </summary>
        public void SetHand()
        {
            var manager = SingletonMonoBehaviour<BattleManager>.Instance;
            gameObject.SetActive(true);
            SummonActive(false);
            HandCardLayer();
            transform.DOKill(false);
            transform.position = manager.FieldToUIPoint(manager.GetDeck(isSelf).GetPosition());
            transform.eulerAngles = BackRotation;
            transform.localScale = Vector3.one * 0.5f;
        }

        /// <summary>
        /// Puts the card on the field layer for the trigger slot at position, face down for the
        /// opponent. A card shown in the UI keeps its place on screen so the caller can move it there.
        /// </summary>
        public void SetTrigger(Vector3 position)
        {
            var manager = SingletonMonoBehaviour<BattleManager>.Instance;
            bool onUI = gameObject.layer == manager.UICamera.gameObject.layer;
            gameObject.SetActive(true);
            SummonActive(false);
            transform.position = onUI ? manager.UIToFieldPoint(transform.position) : position;
            SummonCardLayer();
            transform.eulerAngles = isSelf ? Vector3.zero : BackRotation;
        }

        public void SetOrderInLayer(int order)
        {
            _image.sortingOrder = order;
            _sleeve.sortingOrder = order;
        }

        public void HandCardLayer()
        {
            BattleManager.SetLayer(gameObject, SingletonMonoBehaviour<BattleManager>.Instance.UICamera.gameObject.layer);
        }

        public void SummonCardLayer()
        {
            BattleManager.SetLayer(gameObject, SingletonMonoBehaviour<BattleManager>.Instance.FieldCamera.gameObject.layer);
        }

        /// <summary>
        /// Turns a card on the field back into a card on the UI layer at position.
        /// </summary>
        public void ChangeCard(Vector3 position)
        {
            SummonActive(false);
            gameObject.SetActive(true);
            HandCardLayer();
            transform.DOKill(false);
            transform.position = position;
        }

        /// <summary>
        /// Follows the pointer while dragged; the hand layout skips the card until isDrag is cleared.
        /// </summary>
        public void CatchMove(Vector3 screenPoint)
        {
            isDrag = true;
            transform.DOKill(false);
            transform.position = SingletonMonoBehaviour<BattleManager>.Instance.UICamera.ScreenToWorldPoint(screenPoint);
        }

        /// <summary>
        /// Takes the card out of the battle: its slot is cleared and the card and its summon are destroyed.
        /// </summary>
        public void Remove()
        {
            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(this);
            if (field != null)
            {
                field.Reset();
            }
            SingletonMonoBehaviour<CardManager>.Instance.RemoveCard(this);
            if (summon != null)
            {
                Destroy(summon.gameObject);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// The summon object is made once, hidden, under the battle field.
        /// </summary>
        public void CreateSummonObject()
        {
            if (summon == null)
            {
                summon = Instantiate(_summonPrefab, SingletonMonoBehaviour<BattleManager>.Instance.BattleField);
                BattleManager.SetLayer(summon.gameObject, SingletonMonoBehaviour<BattleManager>.Instance.FieldCamera.gameObject.layer);
            }
            summon.gameObject.SetActive(false);
        }

        public void SummonActive(bool active)
        {
            if (summon != null)
            {
                summon.gameObject.SetActive(active);
            }
        }

        public void Select()
        {
            _selectFrame.SetActive(true);
        }

        public void UnSelect()
        {
            _selectFrame.SetActive(false);
        }

        /// <summary>
        /// Marks the card as a target that can be chosen.
        /// </summary>
        public void OnSelector()
        {
            _selector.SetActive(true);
        }

        public void OffSelector()
        {
            _selector.SetActive(false);
        }
    }
}
