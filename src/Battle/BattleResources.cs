using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Loads what a battle shows before it starts: the effect and movie prefabs under
    /// Resources/Battle/ (kept for Effect and BattleMovie) and each player's card images.
    /// </summary>
    public class BattleResources : SingletonMonoBehaviour<BattleResources>
    {
        // The prefabs the client plays by itself; ids the server sends load on first use.
        static readonly string[] Preloads =
        {
            "Particle/1", "Particle/996", "Particle/997", "Effect/25", "Effect/26", "Effect/27",
            BattleMovie.TurnStartSelf, BattleMovie.TurnStartEnemy, BattleMovie.SpecialSelf, BattleMovie.SpecialEnemy,
            BattleMovie.Win, BattleMovie.Lose,
        };

        [SerializeField]
        private SpriteRenderer _loader;

        private readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

        public GameObject GetObject(string name)
        {
            GameObject obj;
            if (!objects.TryGetValue(name, out obj))
            {
                obj = Resources.Load<GameObject>("Battle/" + name);
                objects[name] = obj;
            }
            return obj;
        }

        public IEnumerator LoadObjects()
        {
            foreach (var name in Preloads)
            {
                GetObject(name);
                yield return null;
            }
        }

        /// <summary>
        /// Loads each card image once, so the asset bundles are cached when the cards show them.
        /// </summary>
        public IEnumerator LoadTextures(PlayerData player)
        {
            var masterCards = player.hands.Concat(player.energies).Concat(player.stock).Select(x => x.GetMasterCard());
            foreach (var path in masterCards.Where(x => x != null).Select(x => x.ImgPath).Distinct())
            {
                yield return SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(path, ImageSize.M, _loader).StartAsCoroutine();
            }
        }
    }
}
