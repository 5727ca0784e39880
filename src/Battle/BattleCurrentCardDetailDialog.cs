using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// Details of a card in the battle with its current cost and power (the Dialog.BattleCardDetail
    /// dialog). Closing only sets the decision; BattleDialog hides the dialog. With auto close set,
    /// the dialog decides by itself after a few seconds.
    /// </summary>
    public class BattleCurrentCardDetailDialog : DialogPresenter, IBackButton, IDataReceiver
    {
        private const float AutoCloseSeconds = 3.0f;

        [SerializeField]
        private BattleCardItemDetail _cardDetail;
        [SerializeField]
        private Text _cost;
        [SerializeField]
        private Text _power;
        [SerializeField]
        private Button _close;

        private BattleCardItem card;
        private Coroutine autoCloseCoroutine;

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

            _cardDetail.SetInformation(card.GetMasterCard(), CardItemBase.DisplayType.Unspecified);
            _cost.text = card.GetCost().ToString();
            _power.text = card.GetPower().ToString();
        }

        /// <summary>
        /// Called after each show; a timer left from an earlier showing is stopped first.
        /// </summary>
        public void SetAutoCloseFLG(bool flg)
        {
            if (autoCloseCoroutine != null)
            {
                StopCoroutine(autoCloseCoroutine);
                autoCloseCoroutine = null;
            }
            if (flg)
            {
                autoCloseCoroutine = StartCoroutine(AutoClose());
            }
        }

        private IEnumerator AutoClose()
        {
            yield return new WaitForSeconds(AutoCloseSeconds);
            autoCloseCoroutine = null;
            OnClose();
        }

        void IBackButton.OnBack()
        {
            OnClose();
        }

        void IDataReceiver.SetReceivableData(ReceivableDataBase data)
        {
            card = (data as BattleCurrentCardDetailDialogData).card;
        }
    }
}
