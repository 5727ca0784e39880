/*
 * Shows a mission panel. Non-panel missions fill slots 0 to 2, each with link, receive and clear
 * markers, and the first IsPanel mission uses the receive button in slot 3. SetReceivableData
 * supplies the models before OnShowStart calls RefreshUI. RefreshUI picks the background, toggles
 * each slot's widgets from the mission state and restarts the pulsing tweens. Receive claims a
 * reward on the server, reloads currencies and, for the panel mission, reloads the mission list.
 * It then hides the dialog once every repository mission is in state 4, or else redraws.
 */
using DG.Tweening;
using Stores;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PanelMissionDialogData : ReceivableDataBase
{
    public UserMissionModel[] models;
}

public class PanelMissionDialog : DialogPresenter, IBackButton, IDataReceiver
{
    const string PanelMissionKey = "PanelMissionStatus";

    [SerializeField]
    private UI_SpriteSwitch _bg;
    [SerializeField]
    private Transform _content;
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private Button[] _receive;
    [SerializeField]
    private Button[] _link;
    [SerializeField]
    private GameObject[] _clear;

    /// <summary>
    /// Replaced either by SetReceivableData or by a successful panel-mission reload in Receive.
    /// </summary>
    private UserMissionModel[] models;

    /// <summary>
    /// Holds the looping tweens from OnStartAnimation so that ClearList can kill them.
    /// </summary>
    private List<Sequence> sequences = new List<Sequence>();

    private void Start()
    {
        // Each click handler looks up the nth non-panel mission when clicked, so it follows a
        // models array that Receive has replaced.
        _receive[0].OnClickAsObservable().Subscribe(_ =>
        {
            var model = models.Where(x => !x.IsPanel).ToArray()[0];
            StartCoroutine(Receive(model));
        }).AddTo(gameObject);
        _link[0].OnClickAsObservable().Subscribe(_ =>
        {
            var model = models.Where(x => !x.IsPanel).ToArray()[0];
            // Hiding first also kills the button tweens before the link coroutine starts.
            OnCancel();
            StartCoroutine(Link(model.Link,model.ContentId));
        }).AddTo(gameObject);

        _receive[1].OnClickAsObservable().Subscribe(_ =>
        {
            var model = models.Where(x => !x.IsPanel).ToArray()[1];
            StartCoroutine(Receive(model));
        }).AddTo(gameObject);
        _link[1].OnClickAsObservable().Subscribe(_ =>
        {
            var model = models.Where(x => !x.IsPanel).ToArray()[1];
            OnCancel();
            StartCoroutine(Link(model.Link, model.ContentId));
        }).AddTo(gameObject);

        _receive[2].OnClickAsObservable().Subscribe(_ =>
        {
            var model = models.Where(x => !x.IsPanel).ToArray()[2];
            StartCoroutine(Receive(model));
        }).AddTo(gameObject);
        _link[2].OnClickAsObservable().Subscribe(_ =>
        {
            var model = models.Where(x => !x.IsPanel).ToArray()[2];
            OnCancel();
            StartCoroutine(Link(model.Link, model.ContentId));
        }).AddTo(gameObject);


        _receive[3].OnClickAsObservable().Subscribe(_ =>
        {
            // Slot 3 always claims the first mission flagged IsPanel.
            StartCoroutine(Receive(models.FirstOrDefault(x => x.IsPanel)));
        }).AddTo(gameObject);

        _cancel.OnClickAsObservable().Subscribe(_ =>
        {
            OnCancel();
        }).AddTo(gameObject);
    }

    private void OnCancel()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        ClearList();
    }

    private void RefreshUI()
    {
        ClearList();
        // The first non-panel mission's image name without ".png" must parse as an integer; for
        // example "12.png" selects background 12.
        var image = int.Parse(models.FirstOrDefault(x => !x.IsPanel).ImgPath.Replace(".png", string.Empty));
        _bg.Change(image);

        var targets = models.Where(x => !x.IsPanel).ToArray();
        // Each non-panel mission maps to the slot with the same index, so there must be no more of
        // them than there are link, receive and clear entries.
        for (int i = 0; i < targets.Length; i++)
        {
            // All three widgets are hidden first, so a state outside 0 to 4 leaves the slot empty.
            _link[i].gameObject.SetActive(false);
            _receive[i].gameObject.SetActive(false);
            _clear[i].SetActive(false);
            switch (targets[i].State)
            {
                case 0:
                case 1:
                case 2:
                    // In states 0 to 2 the link button appears only when the mission has a link.
                    _link[i].gameObject.SetActive(!string.IsNullOrEmpty(targets[i].Link));
                    break;
                // State 3 shows both the receive button and the clear marker; state 4 shows only
                // the clear marker.
                case 3:
                    _receive[i].gameObject.SetActive(true);
                    _clear[i].SetActive(true);
                    break;
                case 4:
                    _clear[i].SetActive(true);
                    break;
            }
        }

        bool IsPanelActive = false;
        // The panel reward becomes claimable only when every non-panel mission is in state 4 and
        // the panel mission is in state 3.
        if(targets.All(x=>x.State == 4))
        {
            IsPanelActive = models.FirstOrDefault(x => x.IsPanel).State == 3;
        }

        _receive[3].gameObject.SetActive(IsPanelActive);

        OnStartAnimation();
    }

    private void OnStartAnimation()
    {
        // The old tweens are killed by ClearList in RefreshUI before this list is emptied.
        sequences.Clear();
        foreach (var item in _receive)
        {
            item.transform.localScale = Vector3.one;
            // Each button scales from 1 to 1.2 over 1.2 seconds and loops without end; hidden
            // buttons are animated too.
            var seq = DOTween.Sequence().Append(item.transform.DOScale(1.2f, 1.2f)).SetLoops(-1).OnKill(()=> 
            {
                item.transform.localScale = Vector3.one;
            });
            sequences.Add(seq);
        }
        foreach (var item in _link)
        {
            item.transform.localScale = Vector3.one;
            var seq = DOTween.Sequence().Append(item.transform.DOScale(1.2f, 1.2f)).SetLoops(-1).OnKill(() =>
            {
                item.transform.localScale = Vector3.one;
            });
            sequences.Add(seq);
        }
    }

    private void ClearList()
    {
        foreach (var item in sequences)
        {
            // Passing false kills the tween without completing it, and the OnKill callback sets
            // the scale back to one.
            item.Kill(false);
        }
    }

    private IEnumerator Receive(UserMissionModel model)
    {
        using (GetGuardDisposable())
        {
            var missionApi = ObservableClient.Get<MissionResponse>(string.Format("missions/receive/{0}", model.MissionId));
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
            {
                yield return missionApi;
                // The extra second keeps the loading indicator on screen after the response
                // arrives.
                yield return new WaitForSeconds(1f);
            }

            yield return ObservableClient.DialogHandler(missionApi);

            // A failed claim ends the coroutine with the model state and the UI left unchanged.
            if (missionApi.HasError)
            {
                yield break;
            }

            // The model is marked as claimed before the currency request, so its state stays 4
            // even if that request fails.
            model.State = 4;
            var currenciesApi = ObservableClient.Get<CurrencyResponse>("currencies");
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
            {
                yield return currenciesApi;
                yield return new WaitForSeconds(1f);
            }

            yield return ObservableClient.DialogHandler(currenciesApi);

            if (!currenciesApi.HasError)
            {
                // Currencies in the repository are replaced only when their request succeeds.
                SingletonMonoBehaviour<UserDataRepository>.Instance.currencies = currenciesApi.Result.Currencies;
            }

            if (model.IsPanel)
            {
                var panelMissionApi = ObservableClient.Get<MissionResponse>("missions/panel");
                using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
                {
                    yield return panelMissionApi;
                    if (!panelMissionApi.HasError)
                    {
                        // A successful reload replaces both the local models and the repository
                        // copy that the close check below reads.
                        models = panelMissionApi.Result.Missions;
                        SingletonMonoBehaviour<UserDataRepository>.Instance.panelMIssionModel = models;
                    }
                }
                yield return ObservableClient.DialogHandler(panelMissionApi);
                _content.localPosition = Vector3.up;
            }

            // When every repository mission is in state 4, the dialog closes without a redraw;
            // otherwise the slots are rebuilt from the current models.
            if (SingletonMonoBehaviour<UserDataRepository>.Instance.panelMIssionModel.All(x=>x.State == 4))
            {
                SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
            }
            else
            {
                RefreshUI();
            }
        }
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        // The scroll content returns to its start position before each redraw.
        _content.localPosition = Vector3.up;
        RefreshUI();
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }


    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        models = (data as PanelMissionDialogData).models;
    }
}
