using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

/// <summary>
/// Shows the loading indicator while any disposable from GetLoadingDisposable is alive.
/// </summary>
public class LoadingManager : SingletonMonoBehaviour<LoadingManager>
{
    [SerializeField]
    private GameObject _indicator;

    private readonly HashSet<IDisposable> _holders = new HashSet<IDisposable>();

    public IDisposable GetLoadingDisposable()
    {
        IDisposable holder = null;
        holder = Disposable.Create(() =>
        {
            _holders.Remove(holder);
            Refresh();
        });
        _holders.Add(holder);
        Refresh();
        return holder;
    }

    /// <summary>
    /// Hides the indicator now; disposables handed out before no longer hold it.
    /// </summary>
    public void Hide()
    {
        _holders.Clear();
        Refresh();
    }

    private void Refresh()
    {
        _indicator.SetActive(_holders.Count > 0);
    }
}
