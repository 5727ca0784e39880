using System;
using System.Runtime.Serialization;

/// <summary>
/// Copies of a card that can be powered up, or of a material card.
/// </summary>
[Serializable]
public class EvolutionsCardModel : UserCardModel
{
    [IgnoreDataMember]
    public bool isSelected;
}
