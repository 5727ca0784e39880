using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// An on button and an off button; the chosen one is shown pressed (not interactable).
/// </summary>
public class UI_ToggleTwoButton : MonoBehaviour
{
    [SerializeField]
    private Button _on;

    [SerializeField]
    private Button _off;

    public Action<bool> OnToggleChanged;

    private void Start()
    {
        _on.OnClickAsObservable().Subscribe(_ => Select(true)).AddTo(gameObject);
        _off.OnClickAsObservable().Subscribe(_ => Select(false)).AddTo(gameObject);
    }

    public void ChangeToggle(bool value)
    {
        _on.interactable = !value;
        _off.interactable = value;
    }

    private void Select(bool value)
    {
        ChangeToggle(value);
        if (OnToggleChanged != null)
        {
            OnToggleChanged(value);
        }
    }
}
