using System;
using System.Runtime.Serialization;

[Serializable]
public class EvolutionsCardModel
{
    [DataMember(Name = "num")]
    public int Num;
    [IgnoreDataMember]
    public bool isSelected;
}
