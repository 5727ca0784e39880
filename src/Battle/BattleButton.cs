using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Battle
{
    /// <summary>
    /// A button on the battle screen, found by its object name. ObservableInput picks it and
    /// InputController calls OnClick, which runs the handler set in the scene while interactable.
    /// </summary>
    public class BattleButton : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent _onClick = new UnityEvent();

        public bool Interactable { get; set; } = true;

        public static BattleButton Get(string name)
        {
            return FindObjectsOfType<BattleButton>().FirstOrDefault(x => x.name == name);
        }

        public void OnClick()
        {
            if (Interactable)
            {
                _onClick.Invoke();
            }
        }
    }
}
