using System;
using System.Collections;
using System.Threading;
using HutongGames.PlayMaker.Actions;
using UniRx;
using UnityEngine;

/// <summary>
/// The Live2D model view. Its Animator plays the state named by the model path; taps on the model
/// reach the model's PlayMaker actions through the uGUIClickSender.
/// </summary>
public class L2DDraw : SingletonMonoBehaviour<L2DDraw>
{
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private uGUIClickSender _clickSender;

    private string _live2dPath;

    public static void SetShopMode()
    {
        L2DSelectAndPlay.isShopMode = true;
    }

    public static void UnSetShopMode()
    {
        L2DSelectAndPlay.isShopMode = false;
    }

    /// <summary>
    /// Shows the model; a model already shown is kept. Reports the path when done.
    /// </summary>
    public IEnumerator Load(string live2dPath, int partnerId, IObserver<string> observer, CancellationToken cancellationToken)
    {
        if (_live2dPath != live2dPath)
        {
            _live2dPath = live2dPath;
            _animator.Play(live2dPath);
            yield return null;
        }
        observer.OnNext(live2dPath);
        observer.OnCompleted();
    }

    public void SetActiveUguiClickSender(bool active)
    {
        _clickSender.isActive = active;
    }

    /// <summary>
    /// Says the shop line of that number and waits until its animation has played once.
    /// </summary>
    public IEnumerator SayShop(int index)
    {
        L2DSelectAndPlay.ShopSayNumber = index;
        _animator.Play("SayShop", 1, 0f);
        yield return new WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(1).normalizedTime < 1f);
    }
}
