using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// The battle's log so far, one line per entry: whose it was, what it did and the card.
    /// BattleDialog hides the dialog once it is closed.
    /// </summary>
    public class BattleLogDialog : DialogPresenter, IBackButton
    {
        [SerializeField]
        private Transform _content;
        /// <summary>
        /// Kept hidden; one copy is shown per log entry.
        /// </summary>
        [SerializeField]
        private Text _line;
        [SerializeField]
        private Button _close;
        [SerializeField]
        private BattleApiProvider _api;

        private readonly List<GameObject> lines = new List<GameObject>();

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

            foreach (var line in lines)
            {
                Destroy(line);
            }
            lines.Clear();

            foreach (var log in _api.CurrenModelt.logHistory)
            {
                var card = log.text.GetMasterCard();
                var line = Instantiate(_line, _content);
                line.gameObject.SetActive(true);
                line.text = string.Format("{0} {1} {2}",
                    SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(log.text.userId) ? "自分" : "相手",
                    (BattleCommand)log.action, card != null ? card.Name : string.Empty);
                lines.Add(line.gameObject);
            }
        }

        void IBackButton.OnBack()
        {
            _decisionType = DecisionType.No;
        }
    }
}
