/*
 * Shows the help button only while the current page implements IHelpParts, and routes clicks to
 * that page's OnHelp. On any other page it clears the callback and hides itself, and it stays
 * subscribed for every page change.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

public class HelpParts : PartsPresenter
{
    [SerializeField]
    Button _help;

    Action _onHelp;

    void Start()
    {
        UIManager.Instance.pageChanged += OnPageChanged;

        _help.OnClickAsObservable()
             .Where(_ => !UIManager.Instance.isUIChangingOrGuarding)
             .Subscribe(_ => SafeInvoke(_onHelp))
             .AddTo(gameObject);
    }

    void SafeInvoke(Action action)
    {
        if (action != null) action();
    }

    void OnPageChanged(PagePresenter page)
    {
        if (page is IHelpParts)
        {
            _onHelp = () => (page as IHelpParts).OnHelp();
            gameObject.SetActive(true);
        }
        else
        {
            _onHelp = null;
            gameObject.SetActive(false);
        }
    }
}
