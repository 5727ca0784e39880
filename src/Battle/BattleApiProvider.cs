/*
 * Wraps one battle API call in a coroutine. SendCommand starts it, and Connecting is true while
 * the request is in flight. On success the current and snapshot models are replaced before
 * onSuccess runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Sends battle commands for the current battle and keeps the models of the last answer.
    /// </summary>
    public class BattleApiProvider : MonoBehaviour
    {
        public BattleModel CurrenModelt { get; private set; }
        public BattleModel SnapshotModel { get; private set; }
        public bool Connecting { get; private set; }

        public void SendCommand(BattleApiCommand cmd, Dictionary<string, string> args, Action onSuccess, Action<Exception> onError)
        {
            StartCoroutine(Send(cmd, args, onSuccess, onError));
        }

        IEnumerator Send(BattleApiCommand cmd, Dictionary<string, string> args, Action onSuccess, Action<Exception> onError)
        {
            Connecting = true;
            var api = ObservableClient.GetBattleAsync(SingletonMonoBehaviour<UserDataRepository>.Instance.battleId, cmd, args);
            yield return api;
            Connecting = false;
            // On failure the models from the last good answer stay in place, and onError gets the
            // same exception that was logged.
            if (api.HasError)
            {
                Debug.LogError(api.Error);
                onError(api.Error);
                yield break;
            }
            CurrenModelt = api.Result.battle.current;
            SnapshotModel = api.Result.battle.snapshot;
            onSuccess();
        }
    }
}
