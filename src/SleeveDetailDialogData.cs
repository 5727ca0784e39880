using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Stores;

/// <summary>
/// Identifies the item whose detail is shown, by id and type.
/// </summary>
public class SleeveDetailDialogData : ReceivableDataBase
{
    /// <summary>
    /// アイテムの固有ID
    /// </summary>
    public int itemId;
    /// <summary>
    /// アイテムタイプ
    /// </summary>
    public int itemType;
}
