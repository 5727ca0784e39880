using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// A battle yes/no question (using an assist, giving up). The positive button shows the sprite
    /// of posiviteSpriteType; a button may be shown as not pressable. BattleDialog hides the dialog.
    /// </summary>
    public class BattleDoubleDialog : DialogPresenter, IBackButton, IDataReceiver
    {
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Text _message;
        [SerializeField]
        private Button _positive;
        [SerializeField]
        private Button _negative;
        [SerializeField]
        private Sprite[] _positiveSprites;

        private void Start()
        {
            _positive.OnClickAsObservable().Subscribe(_ =>
            {
                _decisionType = DecisionType.Yes;
            }).AddTo(gameObject);
            _negative.OnClickAsObservable().Subscribe(_ =>
            {
                _decisionType = DecisionType.No;
            }).AddTo(gameObject);
        }

        void IBackButton.OnBack()
        {
            if (_negative.interactable)
            {
                _decisionType = DecisionType.No;
            }
        }

        void IDataReceiver.SetReceivableData(ReceivableDataBase data)
        {
            var dialogData = data as BattleDoubleDialogData;
            _title.text = dialogData.title;
            _message.text = dialogData.message;
            _positive.image.sprite = _positiveSprites[dialogData.posiviteSpriteType];
            _positive.interactable = dialogData.positiveInteractable;
            _negative.interactable = dialogData.negativeInteractable;
        }
    }
}
