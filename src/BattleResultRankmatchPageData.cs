/*
 * Page data carrying winner and already-ranked-up flags to a receiving page.
 */
using UnityEngine;

public class BattleResultRankmatchPageData : ReceivableDataBase
{
    public bool winner;
    public bool alreadyRankup;
}
