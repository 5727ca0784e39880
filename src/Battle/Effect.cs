/*
 * Spawns short-lived battle visuals. Particles and effects are prefabs fetched from
 * BattleResources by a path built from their id, placed at a world position or at a board slot
 * found through FieldManager, and destroyed after _lifeTime. Damage and heal numbers are copies of
 * hidden text templates. The target line is one shared object, re-aimed on each call and hidden by
 * a restartable coroutine.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// Plays the battle's particles and effects by id (prefabs from BattleResources), the damage
    /// and heal numbers, and the line from an attacker to its target.
    /// </summary>
    public class Effect : MonoBehaviour
    {
        /// <summary>
        /// Seconds before each spawned particle or effect is destroyed, counted from when it is
        /// spawned.
        /// </summary>
        [SerializeField]
        private float _lifeTime = 2f;

        [SerializeField]
        private Text _damageNumber;

        [SerializeField]
        private Text _healNumber;

        [SerializeField]
        private GameObject _targetLine;

        /// <summary>
        /// The pending hide of the target line, kept so the next draw can cancel it.
        /// </summary>
        private Coroutine hideTargetLine;

        public void PlayParticle(int id, Vector3 position)
        {
            Play("Particle/" + id, position);
        }

        public void PlayParticle(int id, int place)
        {
            PlayParticle(id, PlacePosition(place));
        }

        public void PlayBattleEffect(int id, Vector3 position)
        {
            Play("Effect/" + id, position);
        }

        public void PlayBattleEffect(int id, int place)
        {
            PlayBattleEffect(id, PlacePosition(place));
        }

        /// <summary>
        /// The effect flies from the attacker to the defender.
        /// </summary>
        public void PlayBattleEffect(int id, Vector3 from, Vector3 to)
        {
            // The spawned copy moves to the target in 0.2 seconds and stays there until its life
            // time ends.
            Play("Effect/" + id, from).transform.DOMove(to, 0.2f).SetEase(Ease.OutQuad);
        }

        public void PlayDamageNumberEffect(int damage, Vector3 position)
        {
            PlayNumber(_damageNumber, "-" + damage, position);
        }

        public void PlayHealNumberEffect(int healPoint, Vector3 position)
        {
            PlayNumber(_healNumber, "+" + healPoint, position);
        }

        /// <summary>
        /// The line stays while it is drawn again each frame (dragging) and goes a moment later.
        /// </summary>
        public void DrawTargetLineEffect(Component from, FieldController to)
        {
            var start = from.transform.position;
            var direction = to.trans.position - start;
            _targetLine.transform.position = start;
            // Turns the line's x axis toward the target; for example, a direction of (1, 1) gives
            // 45 degrees.
            _targetLine.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
            // The x scale is the distance, so two points 3 units apart give a scale of 3.
            _targetLine.transform.localScale = new Vector3(direction.magnitude, 1, 1);
            _targetLine.SetActive(true);
            // Stopping the earlier wait keeps it from hiding a line that was just drawn, so the
            // line goes 0.3 seconds after the last draw.
            if (hideTargetLine != null)
            {
                StopCoroutine(hideTargetLine);
            }
            hideTargetLine = StartCoroutine(HideTargetLine());
        }

        private IEnumerator HideTargetLine()
        {
            yield return new WaitForSeconds(0.3f);
            _targetLine.SetActive(false);
        }

        private static Vector3 PlacePosition(int place)
        {
            // The place must be the number of an existing slot, since GetField gives null
            // otherwise.
            return SingletonMonoBehaviour<FieldManager>.Instance.GetField(place).trans.position;
        }

        private GameObject Play(string name, Vector3 position)
        {
            var obj = Instantiate(SingletonMonoBehaviour<BattleResources>.Instance.GetObject(name), position, Quaternion.identity);
            obj.SetActive(true);
            Destroy(obj, _lifeTime);
            return obj;
        }

        /// <summary>
        /// A copy of the number template rises and goes.
        /// </summary>
        private void PlayNumber(Text template, string text, Vector3 position)
        {
            // The copy goes under the template's own parent, so it is shown in the same UI as the
            // template.
            var number = Instantiate(template, template.transform.parent);
            number.text = text;
            number.transform.position = position;
            number.gameObject.SetActive(true);
            // The number rises 0.5 units over one second, and it is destroyed when the rise ends.
            number.transform.DOMove(position + new Vector3(0, 0.5f, 0), 1f).SetEase(Ease.OutQuad);
            Destroy(number.gameObject, 1f);
        }
    }
}
