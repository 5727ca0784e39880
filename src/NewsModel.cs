/*
 * Plain data holders: integer id lists, and a notification message with a battle flag.
 */
using System.Collections.Generic;
using UnityEngine;
using MessagePack;
#pragma warning disable 0618

internal class NewsList
{
    public List<int> IdList;
}

    public class NewsStoryIdList
    {
        public int[] IdList;
    }

internal class Notify
{
    public string Message;
    public bool IsBattle;
}
