using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// Counts the thinking time of the side whose turn it is in game time. A limit of 0 means no
    /// limit. When the time runs out, BattleManager is told whose turn timed out.
    /// </summary>
    public class BattleTimer : MonoBehaviour
    {
        [SerializeField]
        private Text _timeText;

        public float TimeLimit { get; private set; }

        private float remaining;
        private bool isRunning;
        private bool isSelf;

        public void SetTimeLimit(float timeLimit)
        {
            TimeLimit = timeLimit;
            TurnBackTime();
        }

        public void TurnBackTime()
        {
            remaining = TimeLimit;
            _timeText.text = TimeLimit > 0 ? Mathf.CeilToInt(remaining).ToString() : "";
        }

        public void Fire(bool isSelf)
        {
            this.isSelf = isSelf;
            isRunning = TimeLimit > 0;
        }

        public void Stop()
        {
            isRunning = false;
        }

        private void Update()
        {
            if (!isRunning)
            {
                return;
            }
            remaining = Mathf.Max(0f, remaining - Time.deltaTime);
            _timeText.text = Mathf.CeilToInt(remaining).ToString();
            if (remaining > 0f)
            {
                return;
            }
            isRunning = false;
            if (isSelf)
            {
                SingletonMonoBehaviour<BattleManager>.Instance.OnPlayerTimeout();
            }
            else
            {
                SingletonMonoBehaviour<BattleManager>.Instance.OnEnemyTimeout();
            }
        }
    }
}
