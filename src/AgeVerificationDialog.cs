/*
 * Lets the user pick a birth date from three dropdowns and records a yes or no decision. On show,
 * the year list holds the last 100 years ending at the current year, with the current year
 * selected. The month list holds 1 to 12. Whenever any dropdown changes, OnChangeDropdown rebuilds
 * the day list so it matches the chosen year and month. Callers read the selection through the
 * three getters, which return the text of the selected options.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class AgeVerificationDialog : DialogPresenter , IBackButton
{
    [SerializeField]
    Button _submit;
    [SerializeField]
    Button _cancel;
    [SerializeField]
    Dropdown _year;
    [SerializeField]
    Dropdown _month;
    [SerializeField]
    Dropdown _day;

    // ボタンにバインドされる処理
    void Start()
    {
        _submit.OnClickAsObservable().Subscribe(_ => OnSubmit()).AddTo(this.gameObject);
        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(this.gameObject);

        // onValueChanged only supplies the changed index, so each listener passes its own new
        // index together with the current values of the other two dropdowns.
        _year.onValueChanged.AddListener(index => OnChangeDropdown(index, _month.value, _day.value));
        _month.onValueChanged.AddListener(index => OnChangeDropdown(_year.value, index, _day.value));
        _day.onValueChanged.AddListener(index => OnChangeDropdown(_year.value, _month.value, index));
    }

    /// <summary>
    /// 選択された年月に合わせて日の選択肢を更新する。
    /// </summary>
    /// <param name="yearIndex"></param>
    /// <param name="monthIndex"></param>
    /// <param name="dayIndex"></param>
    private void OnChangeDropdown(int yearIndex, int monthIndex, int dayIndex)
    {
        // The year and month are parsed from the option text, which depends on OnShowStart having
        // filled the options with plain numbers.
        var yearInt = int.Parse(_year.options[yearIndex].text);
        var monthInt = int.Parse(_month.options[monthIndex].text);
        var dateTime = new DateTime(yearInt, monthInt, 1);
        // The day count comes from the first day of the chosen month. February of a leap year
        // gives 29 options, February of other years gives 28, and April gives 30.
        var endDay = DateTime.DaysInMonth(dateTime.Year, dateTime.Month);
        _day.options = Enumerable.Range(1, endDay).Select(x => new Dropdown.OptionData(x.ToString())).ToList();
        // Clamps the selection when the new list is shorter. With day 31 selected (index 30),
        // switching to April gives 30 options, so the index becomes 29, which is day "30". Setting
        // value fires onValueChanged again, and that rebuild gives the same list without clamping.
        if (_day.value > _day.options.Count - 1)
        {
            _day.value = _day.options.Count - 1;
        }
    }

    public void OnSubmit()
    {
        _decisionType = DecisionType.Yes;
    }

    //戻るボタン
    public void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        var age = 100;
        // The range starts at current year minus 99 and has 100 entries, so it runs from Y-99 to Y
        // for a current year Y.
        _year.options = Enumerable.Range(DateTime.Now.Year - age + 1, age).Select(x => new Dropdown.OptionData(x.ToString())).ToList();
        _year.value = _year.options.Count - 1;
        _month.options = Enumerable.Range(1, 12).Select(x => new Dropdown.OptionData(x.ToString())).ToList();
        _month.value = 0;
        _day.value = 0;
        // Month and day indices are passed as 0, so the first day list is built for January of the
        // current year, which has 31 days.
        OnChangeDropdown(_year.value, 0, 0);
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    /// <summary>
    /// The getters return option text, not numbers. They are only meaningful after OnShowStart has
    /// filled the options.
    /// </summary>
    public string GetYear()
    {
        return _year.options[_year.value].text;
    }
    public string GetMonth()
    {
        return _month.options[_month.value].text;
    }
    public string GetDay()
    {
        return _day.options[_day.value].text;
    }
}
