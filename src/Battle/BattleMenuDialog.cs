/*
 * Every button goes through Close, which records No and asks UIManager to hide the dialog. Each
 * button then starts its own action: opening the log dialog, the settings, or giving up through
 * BattleManager.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// The battle's menu: the log, the settings and giving up. BattleDialog does not hide it, so each
    /// button closes the menu itself before it goes on.
    /// </summary>
    public class BattleMenuDialog : DialogPresenter, IBackButton
    {
        [SerializeField]
        private Button _log;
        [SerializeField]
        private Button _settings;
        [SerializeField]
        private Button _giveUp;
        [SerializeField]
        private Button _close;
        [SerializeField]
        private BattleDialog _battleDialog;

        private void Start()
        {
            _log.OnClickAsObservable().Subscribe(_ =>
            {
                // Close runs first, so the menu is hidden before the next action starts.
                Close();
                _battleDialog.OpenLogDialog();
            }).AddTo(gameObject);
            _settings.OnClickAsObservable().Subscribe(_ =>
            {
                Close();
                SingletonMonoBehaviour<BattleManager>.Instance.OnSettings();
            }).AddTo(gameObject);
            _giveUp.OnClickAsObservable().Subscribe(_ =>
            {
                Close();
                SingletonMonoBehaviour<BattleManager>.Instance.OnGiveup();
            }).AddTo(gameObject);
            _close.OnClickAsObservable().Subscribe(_ =>
            {
                Close();
            }).AddTo(gameObject);
        }

        private void Close()
        {
            _decisionType = DecisionType.No;
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        }

        void IBackButton.OnBack()
        {
            Close();
        }
    }
}
