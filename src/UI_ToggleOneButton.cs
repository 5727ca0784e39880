using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// A button that turns on and off with each tap; _on shows while it is on.
/// </summary>
public class UI_ToggleOneButton : MonoBehaviour
{
    [SerializeField]
    private GameObject _on;

    public bool defaultValue;

    public Action<bool> OnToggleChanged;

    private bool _isOn;

    private void Awake()
    {
        _isOn = defaultValue;
        _on.SetActive(defaultValue);
        GetComponent<Button>().OnClickAsObservable().Subscribe(_ => ChangeToggle(!_isOn, true)).AddTo(gameObject);
    }

    /// <summary>
    /// Every change is reported, also one that is set rather than tapped (the filter dialog fills its
    /// settings so); the second argument says whether it was tapped.
    /// </summary>
    public void ChangeToggle(bool value, bool isTapped)
    {
        _isOn = value;
        _on.SetActive(value);
        if (OnToggleChanged != null)
        {
            OnToggleChanged(value);
        }
    }
}
