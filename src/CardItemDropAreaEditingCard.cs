/*
 * Adds no members to CardItemDropAreaBase and only gives this area its own type.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class CardItemDropAreaEditingCard : CardItemDropAreaBase
{
}
