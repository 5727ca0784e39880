/*
 * SetReceivableData stores the cards, and each time the dialog starts to show, the list is rebuilt
 * from them. The copies from the last showing are destroyed, then the hidden template is copied
 * once per card. Close and back both record No.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// Lists the player's energy cards. Closing only sets the decision; BattleDialog hides the dialog.
    /// </summary>
    public class BattleEnergyDialog : DialogPresenter, IBackButton, IDataReceiver
    {
        [SerializeField]
        private Transform _content;
        /// <summary>
        /// Kept hidden; one copy is shown per energy card.
        /// </summary>
        [SerializeField]
        private Image _cardImage;
        [SerializeField]
        private Button _close;

        private List<CardStatus> cards;
        private readonly List<GameObject> items = new List<GameObject>();

        private void Start()
        {
            _close.OnClickAsObservable().Subscribe(_ =>
            {
                OnClose();
            }).AddTo(gameObject);
        }

        private void OnClose()
        {
            _decisionType = DecisionType.No;
        }

        protected override void OnShowStart()
        {
            base.OnShowStart();

            // Destroying the previous copies keeps cards from piling up when the dialog opens
            // again.
            foreach (var item in items)
            {
                Destroy(item);
            }
            items.Clear();

            foreach (var card in cards)
            {
                var image = Instantiate(_cardImage, _content);
                image.gameObject.SetActive(true);
                // The texture loads in the background, so a copy may show before its image
                // arrives.
                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(card.GetMasterCard().ImgPath, ImageSize.S, image).Subscribe();
                items.Add(image.gameObject);
            }
        }

        void IBackButton.OnBack()
        {
            OnClose();
        }

        void IDataReceiver.SetReceivableData(ReceivableDataBase data)
        {
            cards = (data as BattleEnergyDialogData).cards;
        }
    }
}
