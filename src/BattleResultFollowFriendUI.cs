/*
 * Serializable set of the follow page's scene objects, which the page toggles together and whose
 * friend item it refreshes.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using DG.Tweening;
using System;

using Assets;

[Serializable]
public class BattleResultFollowFriendUI
{
    public GameObject resultTop;
    public GameObject frame;
    public GameObject pageTitle;
    public GameObject titleLine;

    public GameObject followBtn;

    public FriendItem friendItem;
}
