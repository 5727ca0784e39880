using UnityEngine;

namespace Battle
{
    /// <summary>
    /// The turn end button ("btn_turnend"): pressable and shown as such only on the player's own
    /// turn, showing the opponent's turn otherwise.
    /// </summary>
    public class TurnEndButton : BattleButton
    {
        [SerializeField]
        private GameObject _selfTurn;

        [SerializeField]
        private GameObject _enemyTurn;

        public void Set(bool isSelf)
        {
            Interactable = isSelf;
            _selfTurn.SetActive(isSelf);
            _enemyTurn.SetActive(!isSelf);
        }
    }
}
