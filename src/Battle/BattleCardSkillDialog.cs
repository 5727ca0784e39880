using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// The skill a card uses in the battle: the card's image and name and the skill's text.
    /// BattleDialog hides the dialog once it is closed.
    /// </summary>
    public class BattleCardSkillDialog : DialogPresenter, IBackButton, IDataReceiver
    {
        [SerializeField]
        private Image _cardImage;
        [SerializeField]
        private Text _cardName;
        [SerializeField]
        private Text _description;
        [SerializeField]
        private Button _close;

        private BattleCardSkillDialogData dialogData;

        private void Start()
        {
            _close.OnClickAsObservable().Subscribe(_ =>
            {
                _decisionType = DecisionType.No;
            }).AddTo(gameObject);
        }

        protected override void OnShowStart()
        {
            base.OnShowStart();
            _cardName.text = dialogData.card.Name;
            _description.text = dialogData.skill.Description;
            SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(dialogData.card.ImgPath, ImageSize.M, _cardImage).Subscribe();
        }

        void IBackButton.OnBack()
        {
            _decisionType = DecisionType.No;
        }

        void IDataReceiver.SetReceivableData(ReceivableDataBase data)
        {
            dialogData = data as BattleCardSkillDialogData;
        }
    }
}
