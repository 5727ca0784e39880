/*
 * Each movie is a prefab fetched by path from BattleResources, copied, shown for a fixed time and
 * destroyed. Callers yield on these coroutines. A turn banner takes one second, the special cut-in
 * one and a half, and the end movie three, after which BattleManager is told to show the result.
 */
using System.Collections;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// The battle's short movies: the opening, the turn banners, the special summon cut-in and
    /// the win/lose movie that leads to the result.
    /// </summary>
    public static class BattleMovie
    {
        public const string TurnStartSelf = "Movie/TurnStartSelf";
        public const string TurnStartEnemy = "Movie/TurnStartEnemy";
        public const string SpecialSelf = "Movie/SpecialSelf";
        public const string SpecialEnemy = "Movie/SpecialEnemy";
        public const string Win = "Movie/Win";
        public const string Lose = "Movie/Lose";

        public static IEnumerator BattleStart()
        {
            SingletonMonoBehaviour<BattleManager>.Instance.BattleStartMovie();
            // The opening is left to BattleManager, so this finishes at once without waiting.
            yield break;
        }

        public static IEnumerator TurnStart(bool isSelf)
        {
            yield return Play(isSelf ? TurnStartSelf : TurnStartEnemy, 1f);
        }

        public static IEnumerator BattleSpecial(bool isSelf)
        {
            yield return Play(isSelf ? SpecialSelf : SpecialEnemy, 1.5f);
        }

        public static IEnumerator BattleEnd(bool winner)
        {
            yield return Play(winner ? Win : Lose, 3f);
            SingletonMonoBehaviour<BattleManager>.Instance.PageResult(winner);
        }

        static IEnumerator Play(string name, float seconds)
        {
            var movie = Object.Instantiate(SingletonMonoBehaviour<BattleResources>.Instance.GetObject(name));
            movie.SetActive(true);
            yield return new WaitForSeconds(seconds);
            Object.Destroy(movie);
        }
    }
}
