/*
 * Sets up the AppsFlyer SDK on Start and sends tracking events. Every event is first tagged with
 * the player id. In a development configuration the event name gets a "debug_" prefix. The two
 * OnTracking overloads handle separate sets of event types: the first covers only tutorial steps,
 * and the second covers story, battle and lesson events numbered by an id. If a type is not
 * handled by the overload called, nothing is sent.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// appsflyerの設定
/// </summary>
public class AppsflyerSettings : MonoBehaviour
{
    void Start()
    {
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        // SDK debug logging is switched on only in debug builds.
        if (Debug.isDebugBuild)
        {
            AppsFlyer.setIsDebug(true);
        }
        AppsFlyer.setAppID(Application.identifier);
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
    }

    /// <summary>
    /// 課金成功時用
    /// </summary>
    public static void Purchase(Dictionary<string, string> dicEvent)
    {
        // A successful purchase is reported as af_purchase, with the caller's dictionary passed
        // through unchanged.
        string dest = "af_purchase";
        AppsFlyer.setCustomerUserID(SingletonMonoBehaviour<UserDataRepository>.Instance.common.PlayerId);
        if (Configs.IsDevelop)
        {
            // For example, a development build sends debug_af_purchase instead of af_purchase.
            dest = string.Format("debug_" + dest);
        }
        AppsFlyer.trackRichEvent(dest, dicEvent);
    }

    /// <summary>
    /// AppsFlyerの追跡項目追加
    /// </summary>
    /// <param name="eventType"></param>
    public static void OnTracking(AppsFlyerEventType eventType)
    {
        // The customer user id is set again before every event, so the event carries the current
        // player.
        AppsFlyer.setCustomerUserID(SingletonMonoBehaviour<UserDataRepository>.Instance.common.PlayerId);

        // まずは初期化
        var dest = new Dictionary<string, string>();
        // Stays empty for any type that is not a tutorial step. The check after the switch then
        // returns without sending.
        string id = string.Empty;

        switch (eventType)
        {
            case AppsFlyerEventType.Tutorial_Splash:
                id = "af_tutorial_splash";
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Tutorial_Title:
                id = "af_tutorial_title";
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Tutorial_Movie:
                id = "af_tutorial_movie";
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Tutorial_InputName:
                id = "af_tutorial_input_name";
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Tutorial_Story:
                id = "af_tutorial_story";
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Tutorial_Battle:
                id = "af_tutorial_battle";
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Tutorial_FirstDownload:
                id = "af_tutorial_first_download";
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Tutorial_Completion:
                id = "af_tutorial_completion";
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Tutorial_Completion_Story:
                id = "af_tutorial_completion_story";
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Tutorial_Completion_Lesson:
                id = "af_tutorial_completion_lesson";
                dest.Add("af_success", "true");
                break;
        }

        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // Each event sent here carries af_success and af_content_id.
        dest.Add("af_content_id", "Revolve 2");
        if(Configs.IsDevelop)
        {
            // For example, Tutorial_Title is sent as debug_af_tutorial_title in a development
            // configuration.
            id = string.Format("debug_" + id);
        }
        AppsFlyer.trackRichEvent(id, dest);
    }

    /// <summary>
    /// AppsFlyerの追跡項目追加
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="eventId">StageDataDisplayListのID ExcelでEditor列の設定を変更して、IDを割り当てます</param>
    public static void OnTracking(AppsFlyerEventType eventType, int eventId)
    {
        // Same pattern as the first overload, but the eventId is added to the end of the name.
        AppsFlyer.setCustomerUserID(SingletonMonoBehaviour<UserDataRepository>.Instance.common.PlayerId);

        // まずは初期化
        var dest = new Dictionary<string, string>();
        string id = string.Empty;

        switch (eventType)
        {
            case AppsFlyerEventType.Battle_Start:
                // For example, Battle_Win with eventId 12 gives af_main_story_battle_win_12, or
                // debug_af_main_story_battle_win_12 in development.
                id = string.Format("af_main_story_battle_start_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Battle_Win:
                id = string.Format("af_main_story_battle_win_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Battle_Lose:
                id = string.Format("af_main_story_battle_lose_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Story_Start:
                id = string.Format("af_main_story_start_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Story_Clear:
                id = string.Format("af_main_story_clear_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Partner_Battle_Start:
                id = string.Format("af_partner_story_battle_start_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Partner_Battle_Win:
                id = string.Format("af_partner_story_battle_win_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Partner_Battle_Lose:
                id = string.Format("af_partner_story_battle_lose_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Partner_Story_Start:
                id = string.Format("af_partner_story_start_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Partner_Story_Clear:
                id = string.Format("af_partner_story_clear_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Lesson_Start:
                id = string.Format("af_lesson_start_{0}", eventId);
                dest.Add("af_success", "true");
                break;

            case AppsFlyerEventType.Lesson_Clear:
                id = string.Format("af_lesson_clear_{0}", eventId);
                dest.Add("af_success", "true");
                break;
        }

        // Tutorial types passed to this overload reach here with an empty id, so nothing is sent.
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        dest.Add("af_content_id", "Revolve 2");
        if (Configs.IsDevelop)
        {
            id = string.Format("debug_" + id);
        }
        AppsFlyer.trackRichEvent(id, dest);
    }
}
