using System.Collections;
using UnityEngine;

namespace Utage
{
    /// <summary>
    /// Character intro of the CharaAppearIn/Out commands: the character with its shadow and a
    /// description panel. Skip follows the ADV engine's skip flag.
    /// </summary>
    public class AdvCharaAppearance : MonoBehaviour
    {
        [SerializeField] AdvCharaAppearanceChara chara;
        [SerializeField] AdvCharaAppearanceDesc desc;

        static AdvEngine engine;

        public static bool IsSkip()
        {
            return engine != null && engine.Config.IsSkip;
        }

        public void SetEngine(AdvEngine advEngine)
        {
            engine = advEngine;
        }

        public void SetDescription(string str)
        {
            desc.SetString(str);
        }

        public void SetChara(int charaId)
        {
            chara.SetChara(charaId);
        }

        /// <summary>
        /// Starts the intro on this object at once; the returned IEnumerator only waits for its end.
        /// </summary>
        public IEnumerator InAnim()
        {
            return WaitAll(StartCoroutine(chara.InAnim()), StartCoroutine(desc.InAnim()));
        }

        /// <summary>
        /// Starts the exit on this object at once; the returned IEnumerator only waits for its end.
        /// </summary>
        public IEnumerator OutAnim()
        {
            return WaitAll(StartCoroutine(chara.OutAnim()), StartCoroutine(desc.OutAnim()));
        }

        static IEnumerator WaitAll(Coroutine a, Coroutine b)
        {
            yield return a;
            yield return b;
        }
    }
}
