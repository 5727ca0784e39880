/*
 * Plays a one-shot entry effect: the "in" object shown from Awake hands over to the "end" particle
 * object, after which the whole GameObject destroys itself.
 */
using System.Collections;
using UnityEngine;

namespace Battle
{
    public class BattleInEffect : MonoBehaviour
    {
        [SerializeField]
        private GameObject inPrefab;

        [SerializeField]
        private GameObject endPrefab;

        private GameObject inObject;

        private GameObject endObject;

        [SerializeField]
        private float inParticleWaitSeconds = 1f;

        [SerializeField]
        private float endParticleWaitSeconds = 1f;

        private void Awake()
        {
            inObject = Instantiate(inPrefab, transform);
            inObject.SetActive(true);
            endObject = Instantiate(endPrefab, transform);
            endObject.SetActive(false);
        }

        public IEnumerator Play()
        {
            // OnPlay runs independently, so the caller resumes after endParticleWaitSeconds while
            // the cleanup continues.
            StartCoroutine(OnPlay());
            yield return new WaitForSeconds(endParticleWaitSeconds);
        }

        public IEnumerator OnPlay()
        {
            var endParticle = GetParticle(endObject);

            endObject.SetActive(true);
            yield return new WaitForSeconds(inParticleWaitSeconds);
            inObject.SetActive(false);

            yield return new WaitWhile(() => endParticle.IsAlive(true));

            endObject.SetActive(false);
            yield return null;

            // Destroying the GameObject ends this coroutine too, so Play works once per instance.
            Destroy(gameObject);
        }

        public ParticleSystem GetParticle(GameObject obj)
        {
            // Passing true includes inactive children, which is needed because endObject is still
            // inactive when OnPlay fetches its particle.
            return obj.GetComponentInChildren<ParticleSystem>(true);
        }
    }
}
