/*
 * Empty abstract MonoBehaviour base from which the header, help, mask, right navigation and
 * subtitle parts derive.
 */
using UnityEngine;
using UniRx;

public abstract class PartsPresenter : MonoBehaviour
{
}
