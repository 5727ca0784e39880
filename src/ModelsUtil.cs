/*
 * Card filtering and sort-key helpers over master and user card models. GetFilterResult checks a
 * card against per-category selection maps, and GetSortResult turns a card and SortCategory into
 * an int to order by. The user-card overloads resolve to the master card, except that sorting by
 * Num uses the user's owned count.
 */
using System.Collections.Generic;
using System.Linq;

public static class ModelsUtil
{
	public static bool GetFilterResult(MasterCardModel model, Dictionary<FilterCategory, Dictionary<int, bool>> filter)
	{
		// Element, Race and Rarity are shifted to zero-based keys; Cost and Level are used as they
		// are.
		int key = model.Element - 1;
		if (filter.ContainsKey(FilterCategory.Element))
		{
            // A category filters only when at least one of its entries is true, and a card is
            // rejected only when its key exists and is false. Example: Element 3 gives key 2;
            // {0:true, 2:false} rejects it, while all-false or a missing key 2 lets it pass.
            if (filter[FilterCategory.Element].Any(x => x.Value) 
                && filter[FilterCategory.Element].ContainsKey(key) && !filter[FilterCategory.Element][key])
			{
				return false;
			}
		}
		int key2 = model.Race - 1;
		if (filter.ContainsKey(FilterCategory.Race))
		{
            if (filter[FilterCategory.Race].Any(x => x.Value)
                && filter[FilterCategory.Race].ContainsKey(key2) && !filter[FilterCategory.Race][key2])
			{
				return false;
			}
		}
		int key3 = model.Cost;
		if (filter.ContainsKey(FilterCategory.Cost))
		{
            if (filter[FilterCategory.Cost].Any(x => x.Value)
                && filter[FilterCategory.Cost].ContainsKey(key3) && !filter[FilterCategory.Cost][key3])
			{
				return false;
			}
		}
		int key4 = model.Rarity - 1;
		if (filter.ContainsKey(FilterCategory.Rarity))
		{
            if (filter[FilterCategory.Rarity].Any(x => x.Value)
                && filter[FilterCategory.Rarity].ContainsKey(key4) && !filter[FilterCategory.Rarity][key4])
			{
				return false;
			}
		}
		int key5 = model.Level;
		if (filter.ContainsKey(FilterCategory.Level))
		{
            if (filter[FilterCategory.Level].Any(x => x.Value)
                && filter[FilterCategory.Level].ContainsKey(key5) && !filter[FilterCategory.Level][key5])
			{
				return false;
			}
		}
		return true;
	}

	public static bool GetFilterResult(UserCardModel model, Dictionary<FilterCategory, Dictionary<int, bool>> filter)
	{
		MasterCardModel cardMaster = model.GetCardMaster();
		return GetFilterResult(cardMaster, filter);
	}

	public static int GetSortResult(MasterCardModel model, SortCategory category, int optionalUserNum = 0)
	{
		switch (category)
		{
		// Unlisted categories sort by CardId.
		default:
			return model.CardId;
		case SortCategory.Element:
			return model.Element;
		case SortCategory.Cost:
			return model.Cost;
		case SortCategory.Power:
			return model.Power;
		case SortCategory.Rarity:
			return model.Rarity;
		case SortCategory.Race:
			return model.Race;
		// Master cards carry no owned count, so Num uses the caller-supplied value, 0 by default.
		case SortCategory.Num:
			return optionalUserNum;
		case SortCategory.Level:
			return model.Level;
		}
	}

	public static int GetSortResult(UserCardModel model, SortCategory category)
	{
		if (category != SortCategory.Num)
		{
			MasterCardModel cardMaster = model.GetCardMaster();
			return GetSortResult(cardMaster, category);
		}
		return model.Num;
	}

	/// <summary>
	/// True only when both the outer and the inner key exist.
	/// </summary>
	private static bool ContainsKey<T, U, V>(Dictionary<T, Dictionary<U, V>> self, T key1, U key2)
	{
		return self.ContainsKey(key1) && self[key1].ContainsKey(key2);
	}
}
