/*
 * Sets isNewDay when the day, counted from 4 a.m., differs from the day stored in PlayerPrefs at
 * the previous call, and then stores today.
 */
using UnityEngine;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Revolve")]
	[Tooltip("呼び出された時、日付が変わっていたら(朝4時スタート)1/変わってなければ0")]
	public class LastLoginCheck : FsmStateAction
	{

		const string home_last_login = "home_last_login";
		[RequiredField]
		public FsmBool isNewDay;

		/// <summary>
		/// OnEnter
		/// </summary>
		public override void OnEnter()
		{
			DateTime now_data = now ();
			// Packing the date as yyyymmdd keeps every later day numerically larger.
			int now_number = now_data.Year * 10000 + now_data.Month * 100 +now_data.Day;

			// The fallback is below any real date, so the first call reports a new day.
			int last_number = PlayerPrefs.GetInt (home_last_login, 19010101);
			PlayerPrefs.SetInt (home_last_login, now_number);
			isNewDay.Value = (now_number - last_number > 0);
			Finish ();
		}
		static DateTime now()
		{
			DateTime d = DateTime.Now;//シリアルの日付を得る
			// Shifting back four hours makes times before 4 a.m. count as the previous day.
			d = d.AddHours (-4);
			return d;
		}
	}
}
