/*
 * Polls each frame for the Escape key and forwards it to UIManager's onBacked handler, if one is
 * set and the UI isn't changing or guarding.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class BackButtonManager : SingletonMonoBehaviour<BackButtonManager>
{
    // Use this for initialization
    void Start()
    {
        this.UpdateAsObservable().Where(_ => Input.GetKeyDown(KeyCode.Escape)).Subscribe(_ => SafeInvoke()).AddTo(gameObject);
    }

    void SafeInvoke()
    {
        // Presses during a UI change or guard are dropped, not queued.
        if (SingletonMonoBehaviour<UIManager>.Instance.onBacked != null && !SingletonMonoBehaviour<UIManager>.Instance.isUIChangingOrGuarding)
        {
            SingletonMonoBehaviour<UIManager>.Instance.onBacked();
        }
    }
}
