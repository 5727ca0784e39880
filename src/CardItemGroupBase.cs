/*
 * Fills a fixed set of child card items with one page of models. Each UpdateItems overload passes
 * the page index and model count to SetChildren, along with a callback that fills one item.
 * SetChildren then shows a child only when a model exists for its slot.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UniRx;
public abstract class CardItemGroupBase : MonoBehaviour
{
    private CardItemBase[] _childrenCache;
    protected CardItemBase[] _children
    {
        get
        {
            // Looked up once and then cached, so children added later are not included.
            return _childrenCache ?? (_childrenCache = GetComponentsInChildren<CardItemBase>());
        }
    }

    protected void UpdateItems (UserCardModel[] models, CardItemBase.DisplayType displayType, int count, int leaderCardId = 0)
    {
        SetChildren(count, models.Length, (i, item) => {
            item.SetInformation(models[i], displayType, leaderCardId);
        });
    }

    protected void UpdateItems (MasterCardModel[] models, CardItemBase.DisplayType displayType, int count)
    {
        SetChildren(count, models.Length, (i, item) => {
            item.SetInformation(models[i], displayType, true);
        });
    }

	protected void UpdateItems (UserGachaResultModel[] models, CardItemBase.DisplayType displayType, int count)
	{
		SetChildren (count, models.Length, (int i, CardItemBase item) => {
			item.SetInformation (models [i], displayType);
		});
	}

	protected void UpdateItems (EvolutionsCardModel[] models, CardItemBase.DisplayType displayType, int count)
	{
        SetChildren(count, models.Length, (i, item) => {
            item.SetInformation(models[i], i, displayType);
        });
    }

    protected void SetChildren(int itemGroupIndex, int displayItemLength, System.Action<int, CardItemBase> callback)
    {
        // Example: with 4 children, page 2 and 10 models, the start index is 8. Children 0 and 1
        // show models 8 and 9, and children 2 and 3 stay hidden.
        int itemIndex = _children.Length * itemGroupIndex;
        for (int i = 0; i < _children.Length; i++) {
            _children[i].gameObject.SetActive(false);
            if (itemIndex + i >= displayItemLength) continue;
            callback(itemIndex + i, _children[i]);
            _children[i].gameObject.SetActive(true);
        }
    }
}
