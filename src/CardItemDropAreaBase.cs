/*
 * Adds an ObservableDropTrigger to this GameObject on first access of dropTrigger, then returns
 * that same trigger on every later access.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx.Triggers;

public abstract class CardItemDropAreaBase : MonoBehaviour
{
    private ObservableDropTrigger _dropTrigger;

    public ObservableDropTrigger dropTrigger
    {
        get
        {
            return _dropTrigger ?? (_dropTrigger = gameObject.AddComponent<ObservableDropTrigger>()); 
        }
    }
}
