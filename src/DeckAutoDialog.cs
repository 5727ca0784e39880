using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks how a deck is built automatically: each type button stores its type (1 onward) as
/// UserDataRepository.autoType and answers Yes; the deck detail page then sends it.
/// </summary>
public class DeckAutoDialog : DialogPresenter, IBackButton
{
    [SerializeField]
    private Button[] _types;
    [SerializeField]
    private Button _cancel;

    private void Start()
    {
        for (int i = 0; i < _types.Length; i++)
        {
            var type = (i + 1).ToString();
            _types[i].OnClickAsObservable().Subscribe(_ =>
            {
                SingletonMonoBehaviour<UserDataRepository>.Instance.autoType = type;
                _decisionType = DecisionType.Yes;
            }).AddTo(gameObject);
        }

        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
