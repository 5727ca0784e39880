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
        ChangeToggle(defaultValue, false);
        GetComponent<Button>().OnClickAsObservable().Subscribe(_ => ChangeToggle(!_isOn, true)).AddTo(gameObject);
    }

    public void ChangeToggle(bool value, bool notify)
    {
        _isOn = value;
        _on.SetActive(value);
        if (notify && OnToggleChanged != null)
        {
            OnToggleChanged(value);
        }
    }
}
