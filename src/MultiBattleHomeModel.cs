/*
 * Holds the multi-battle home data read from the "schedule" and "user_data" keys, with three
 * checks that each scan Schedule for one EventType value.
 */
using MessagePack;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Utf8Json;

[Serializable]
public class MultiBattleHomeModel
{
    /// <summary>
    /// ユーザスケジュール
    /// </summary>
    [DataMember(Name = "schedule")]
    public MultiBattleScheduleModel[] Schedule;

    /// <summary>
    /// マルチバトルユーザデータ
    /// </summary>
    [DataMember(Name = "user_data")]
    public MultiBattleUserDataModel UserData;

    /// <summary>
    /// ホムンクルスのコレクションイベントを取得しているか(不要)。
    /// </summary>
    /// <returns></returns>
    public bool IsHomunculusEvent()
    {
        // True once any schedule entry has EventType 5; an empty array gives false, and a null
        // Schedule makes Any throw.
        return this.Schedule.Any(x => x.EventType == 5);
    }

    /// <summary>
    /// ハロウィンのコレクションイベントを取得しているか(不要)。
    /// </summary>
    /// <returns></returns>
    public bool IsHalloweenEvent()
    {
        // Same scan, for EventType 6.
        return this.Schedule.Any(x => x.EventType == 6);
    }

    /// <summary>
    /// クリスマスのコレクションイベントを取得しているか(不要)。
    /// </summary>
    /// <returns></returns>
    public bool IsChristmasEvent()
    {
        // Same scan, for EventType 7.
        return this.Schedule.Any(x => x.EventType == 7);
    }
}
