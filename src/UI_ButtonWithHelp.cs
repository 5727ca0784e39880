/*
 * Shows a help popup while the icon is held and hides it on release, exit or click. The popup text
 * is the direct string when one is set, otherwise the localised text for the configured key.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;
using Unity.Linq;

public class UI_ButtonWithHelp : MonoBehaviour
{
    [SerializeField]
    private string _helpTextKey;

    [SerializeField]
    private Button _button;
    public UnityEngine.UI.Button button
    {
        get { return _button; }
    }

    [SerializeField]
    private Image _icon;

    [SerializeField]
    private GameObject _helpBadge;

    [SerializeField]
    private GameObject _helpObjectProto;

    private GameObject _helpObjectCache;

    private string _directHelpString;

    private void Start()
    {
        var stream1 = _icon.OnPointerDownAsObservable();
        // Amb relays only whichever of up, exit or click fires first in each pass.
        var stream2 = Observable.Amb(_icon.OnPointerUpAsObservable(), _icon.OnPointerExitAsObservable(), _icon.OnPointerClickAsObservable()); // 指を離した orExit orClick

        // Each press shows help once, then waits for a release-type event before re-subscribing.
        // The hide stream mirrors this, so show and hide alternate until the object is destroyed.
        stream1.TakeUntil(stream2).RepeatUntilDestroy(gameObject).Subscribe(_ =>
        {
            OnShowHelp();
        }).AddTo(gameObject);

        stream2.TakeUntil(stream1).RepeatUntilDestroy(gameObject).Subscribe(_ =>
        {
            OnHideHelp();
        }).AddTo(gameObject);
    }

    private void OnShowHelp()
    {
        // A new popup is added as a child on every show, and only the latest one is tracked for
        // hiding.
        _helpObjectCache = gameObject.Add(_helpObjectProto);
        _helpObjectCache.GetComponent<UI_Help>().SetHelpText(string.IsNullOrEmpty(_directHelpString) ? LangaugeManager.Instance.LocalizeText(_helpTextKey) : _directHelpString);
        _helpObjectCache.SetActive(true);
    }

    private void OnHideHelp()
    {
        if (_helpObjectCache != null)
        {
            DestroyImmediate(_helpObjectCache);
        }
    }

    public void SetHelpTextDirect(string helpText)
    {
        _directHelpString = helpText;
    }
}
