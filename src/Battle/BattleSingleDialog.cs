using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// A battle message with one button. OK only sets the decision; BattleDialog hides the dialog.
    /// </summary>
    public class BattleSingleDialog : DialogPresenter, IBackButton, IDataReceiver
    {
        [SerializeField]
        private Text _message;
        [SerializeField]
        private Button _ok;

        private void Start()
        {
            _ok.OnClickAsObservable().Subscribe(_ =>
            {
                _decisionType = DecisionType.Yes;
            }).AddTo(gameObject);
        }

        void IBackButton.OnBack()
        {
            _decisionType = DecisionType.Yes;
        }

        void IDataReceiver.SetReceivableData(ReceivableDataBase data)
        {
            _message.text = (data as BattleSingleDialogData).message;
        }
    }
}
