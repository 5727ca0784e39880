using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// A player's life shown on the board, moved by the damage and heal logs.
    /// </summary>
    public class StatusHp : MonoBehaviour
    {
        [SerializeField] private Text _text;

        int max;
        public int Value { get; private set; }

        public void Set(int hp, int max)
        {
            this.max = max;
            Value = hp;
            _text.text = Value.ToString();
        }

        public void Damage(int damage)
        {
            Set(Mathf.Max(0, Value - damage), max);
        }

        public void Heal(int healPoint)
        {
            Set(Mathf.Min(max, Value + healPoint), max);
        }
    }
}
