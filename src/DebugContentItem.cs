/*
 * Fills one reused row of a debug list. UpdateItem copies the DebugModel at an index from the
 * parent DebugDialog and shows only the toggle, input field or button that its Type calls for.
 * Toggle and text edits go back through the parent's SetDebugData under the current model's id,
 * and the button asks the parent to start a battle.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class DebugContentItem : MonoBehaviour, IScrollItem
{
    [SerializeField] private DebugDialog _parent;
    [SerializeField] private InputField  _inputField;
    [SerializeField] private UI_ToggleTwoButton  _toggle;
    [SerializeField] private Button      _button;
    [SerializeField] private Text        _displayText;

    /// <summary>
    /// Replaced on every UpdateItem call; both OnValueChanged overloads read its id, so an edit
    /// applies to the entry this row showed last.
    /// </summary>
    private DebugModel model = new DebugModel();

    private void Start()
    {
        _button
            .GetComponent<Button>()
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                _parent.OnStartBattle();
            }).AddTo(gameObject);

        _toggle.OnToggleChanged = ( x =>
            {
                OnValueChanged(x);
            }
        );

    }

    /// <summary>
    /// スクロールビューのスクロール処理で呼び出されるメソッド
    /// </summary>
    /// <param name="count"></param>
    public void UpdateItem(int count)
    {
        // All three controls are hidden first, so a reused row does not keep the control of the
        // entry it showed before.
        _toggle.gameObject.SetActive(false);
        _inputField.gameObject.SetActive(false);
        _button.gameObject.SetActive(false);

        model = _parent.debug[count];

        _displayText.text = string.Format("{0}", model.DisplayText);

        switch (model.Type)
        {
            case DebugType.Toggle:
                _toggle.ChangeToggle(SingletonMonoBehaviour<DebugData>.Instance.isShuffle);
                _toggle.gameObject.SetActive(true);
                break;
            case DebugType.InputFiled:
                _inputField.gameObject.SetActive(true);
                // Ids 2 to 5 fill the field from myLife, enemyLife, myEnergy and enemyEnergy in
                // that order; any other id leaves the field's earlier text in place.
                switch(model.id)
                {
                    case 2:
                        _inputField.GetComponent<InputField>().text = string.Format("{0}", SingletonMonoBehaviour<DebugData>.Instance.myLife);
                        break;
                    case 3:
                        _inputField.GetComponent<InputField>().text = string.Format("{0}", SingletonMonoBehaviour<DebugData>.Instance.enemyLife);
                        break;
                    case 4:
                        _inputField.GetComponent<InputField>().text = string.Format("{0}", SingletonMonoBehaviour<DebugData>.Instance.myEnergy);
                        break;
                    case 5:
                        _inputField.GetComponent<InputField>().text = string.Format("{0}", SingletonMonoBehaviour<DebugData>.Instance.enemyEnergy);
                        break;
                }
                break;
            case DebugType.Button:
                _button.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// 文字入力タイプのユーザー操作に応じたイベント（HPやエネルギーの入力の時出る）
    /// </summary>
    /// <param name="inputText"></param>
    public void OnValueChanged(string inputText)
    {
        // InputFiledに何もないとき
        if (inputText.Length == 0)
        {
            return;
        }

        int inputValue = int.Parse(inputText);

        // 自分と相手の体力の下限
        switch(model.id)
        {
            case 2:
            case 3:
                // For ids 2 and 3, zero or less becomes 7000, the same value DebugData starts
                // with; for example, -5 is sent as 7000.
                inputValue = inputValue <= 0 ? 7000 : inputValue;
                break;
            case 4:
            case 5:
                // For ids 4 and 5, negative values become 0; other ids send the parsed number
                // unchanged.
                inputValue = inputValue <= 0 ? 0 : inputValue;
                break;
        }

        _parent.SetDebugData(model.id, string.Format("{0}", inputValue));
    }

    private void OnValueChanged(bool enable)
    {
        // The bool is sent as the text True or False.
        _parent.SetDebugData(model.id, string.Format("{0}", enable));
    }
}
