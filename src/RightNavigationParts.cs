/*
 * Shows the right navigation panel with the title supplied by a page that implements
 * IRightNavigationParts. On any other page it clears the text and hides itself. It stays
 * subscribed, so it updates on every page change.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using TMPro;

public class RightNavigationParts : PartsPresenter
{
    [SerializeField]
    TextMeshProUGUI _title;

    void Start()
    {
        UIManager.Instance.pageChanged += OnPageChanged;
    }

    void SafeInvoke(Action action)
    {
        if (action != null) action();
    }

    void OnPageChanged(PagePresenter page)
    {
        if (page is IRightNavigationParts)
        {
            _title.text = (page as IRightNavigationParts).GetTitle();
            gameObject.SetActive(true);
        }
        else
        {
            _title.text = string.Empty;
            gameObject.SetActive(false);
        }
    }
}
