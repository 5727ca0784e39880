/*
 * Shows a titled text-input dialog configured by InputDialogData. Typed characters are filtered
 * down to Japanese kana, CJK ideographs, ASCII and a set of full-width symbols, and the text is
 * cut to maxLength when editing ends. Submit copies the text into UserDataRepository.editingString
 * and records Yes only when it is non-empty. Cancel and back record No, except that back does
 * nothing in the Title scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using Layout;
using TMPro;
using Extensions;
using System.Text.RegularExpressions;

public class InputDialogData : ReceivableDataBase
{
    public string title;
    public string introText;
    public string initialValue;
    /// <summary>
    /// Values below 1 turn the length limit off.
    /// </summary>
    public int maxLength;
}

public class InputDialog : DialogPresenter,IBackButton, IDataReceiver
{
    [SerializeField]
    private Text _title;
    [SerializeField]
    private Text _intro;
    [SerializeField]
    private InputField _input;

    [SerializeField]
    private Button _submit;
    [SerializeField]
    private Button _cancel;

    private InputDialogData _data;

    private void Start()
    {
        // The cancel button is optional; without it the dialog can only be left by submitting or
        // by back.
        if (_cancel != null)
        {
            _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
        }
        _submit.OnClickAsObservable().Subscribe(_ => OnSubmit()).AddTo(gameObject);
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        _title.text = _data.title;
        _intro.text = _data.introText;
        _input.text = _data.initialValue;
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    public void OnValueChanged(string text)
    {
        var str = CheckString(text);
        // Writes back only when filtering removed something, so an already-filtered string passes
        // through unchanged.
        if(!text.Equals(str))
        {
            _input.text = str;
        }
    }

    public void OnEndEdit(string text)
    {
        // Cuts the text to its first maxLength characters, e.g. maxLength 8 with 10 characters
        // removes the last 2.
        if (_data.maxLength >= 1 && text.Length >= _data.maxLength + 1)
        {
            _input.text = _input.text.Remove(_data.maxLength, _input.text.Length - _data.maxLength);
        }
    }

    private string CheckString(string text)
    {
        string s = string.Empty;
        for(int i=0;i < text.Length; i++)
        {
            var c = text[i];
            #region Surrogate(代理文字対策。文字結果に含めない処理で対応。)
            // Both halves of a surrogate pair are skipped, so characters outside the Basic
            // Multilingual Plane, such as emoji, are dropped: aあ followed by an emoji becomes aあ.
            if (Char.IsSurrogate(c))
            {
                continue;
            }
            #endregion
            
            #region サロゲート処理無し
            string str = string.Empty+c;
            // Each single character is tested against the allowed classes in turn; one that
            // matches none of them is dropped.
            if (Regex.IsMatch(str, @"^\p{IsHiragana}+$"))
            {
                //口ずさむ必要なし
            }
            else if (Regex.IsMatch(str, @"^[\p{IsKatakana}\u31F0-\u31FF\u3099-\u309C\uFF65-\uFF9F]+$"))
            {
                //口ずさむ必要なし
            }
            else if (Regex.IsMatch(str, @"[\p{IsCJKUnifiedIdeographs}\p{IsCJKCompatibilityIdeographs}\p{IsCJKUnifiedIdeographsExtensionA}]|[\uD840-\uD869][\uDC00-\uDFFF]|\uD869[\uDC00-\uDEDF]"))
            {
                //口ずさむ必要なし
            }
            else if (Regex.IsMatch(str, @"^[a-zA-Z0-9!-/:-@≠\[-`{-~\s]+$"))
            {
                //口ずさむ必要なし
            }
            else if (Regex.IsMatch(str, @"^[！”＃＄％＆’（）＝～｜‘｛＋＊｝＜＞？＿－＾￥＠「；：」、。・]+$"))
            {
                //口ずさむ必要なし
            }
            else
            {
                //NGなので更新しないでループ
                continue;
            }            
            #endregion
            s += str;
        }
        return s;
    }

    private void OnSubmit()
    {
        // editingString is overwritten even when empty, but Yes is recorded only for non-empty
        // text, so an empty submit leaves the dialog open.
        UserDataRepository.Instance.editingString = _input.text;
        
        if(UserDataRepository.Instance.editingString.Length != 0) {
          _decisionType = DecisionType.Yes;
        }
    }

    void IBackButton.OnBack()
    {
        //ユーザー名入力で返すとき、PopUpを表示できなくて不具合が起きる(Titleで対応忘れ)
        if (SceneManagerHelper.ActiveSceneName != Scene.Title.ToString()) {
          OnCancel();
        }
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // The as-cast leaves _data null for other payload types, and OnShowStart then throws when
        // reading its title.
        this._data = data as InputDialogData;
    }
}
