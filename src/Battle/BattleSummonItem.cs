using System;
using System.Collections;
using UniRx;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// The figure a summoned card stands as on its field slot (BattleCardItem.summon).
    /// </summary>
    public class BattleSummonItem : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _image;

        private MasterCardModel masterCard;

        public void SetMasterData(MasterCardModel masterCard)
        {
            this.masterCard = masterCard;
        }

        public void SetTexture()
        {
            LoadTexture().Subscribe();
        }

        /// <summary>
        /// With waitForLoad the coroutine ends once the image is set; otherwise it only starts the load.
        /// </summary>
        public IEnumerator SetTextureCoroutine(bool waitForLoad)
        {
            if (waitForLoad)
            {
                yield return LoadTexture().StartAsCoroutine();
            }
            else
            {
                SetTexture();
            }
        }

        private IObservable<Unit> LoadTexture()
        {
            return SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(masterCard.ImgPath, ImageSize.L, _image);
        }
    }
}
