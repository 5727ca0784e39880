/*
 * Lists the debug rows and copies each edited value into the DebugData singleton through
 * SetDebugData, keyed by row id. Starting a battle marks DebugData as debug mode, then starts a
 * normal-difficulty CPU battle that loads the Battle scene once it is ready.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Debug battle settings, for developer builds only (HomePage shows its button only when
/// Configs.IsDevelop).
/// </summary>
public class DebugDialog : DialogPresenter, IBackButton
{
    [SerializeField]
    private InfiniteScrollEx _scroll;
    [SerializeField]
    private Button _cancel;

    /// <summary>
    /// Rows of the list; ids 2 to 5 are the lives and energies that DebugContentItem edits.
    /// </summary>
    public DebugModel[] debug =
    {
        new DebugModel { id = 1, DisplayText = "シャッフル", Type = DebugType.Toggle },
        new DebugModel { id = 2, DisplayText = "自分の体力", Type = DebugType.InputFiled },
        new DebugModel { id = 3, DisplayText = "相手の体力", Type = DebugType.InputFiled },
        new DebugModel { id = 4, DisplayText = "自分のエネルギー", Type = DebugType.InputFiled },
        new DebugModel { id = 5, DisplayText = "相手のエネルギー", Type = DebugType.InputFiled },
        new DebugModel { id = 6, DisplayText = "バトル開始", Type = DebugType.Button },
    };

    private void Start()
    {
        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
    }

    private void OnCancel()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        _scroll.RefreshItems(debug.Length);
    }

    /// <summary>
    /// Ids 1 to 5 map to one setting each; any other id, such as the battle button's 6, changes
    /// nothing. The value must parse as a bool for id 1 and as an int for the others, or Parse
    /// throws and the setting keeps its old value.
    /// </summary>
    public void SetDebugData(int id, string value)
    {
        var data = SingletonMonoBehaviour<DebugData>.Instance;
        switch (id)
        {
            case 1:
                data.isShuffle = bool.Parse(value);
                break;
            case 2:
                data.myLife = int.Parse(value);
                break;
            case 3:
                data.enemyLife = int.Parse(value);
                break;
            case 4:
                data.myEnergy = int.Parse(value);
                break;
            case 5:
                data.enemyEnergy = int.Parse(value);
                break;
        }
    }

    /// <summary>
    /// Starts a CPU battle created with the debug settings.
    /// </summary>
    public void OnStartBattle()
    {
        StartCoroutine(StartBattleTask());
    }

    private IEnumerator StartBattleTask()
    {
        // Set before StartAiBattle runs; nothing in this dialog sets it back to false.
        SingletonMonoBehaviour<DebugData>.Instance.isDebugMode = true;
        // The guard and the loading indicator are held until StartAiBattle finishes, then released
        // in reverse order.
        using (GetGuardDisposable())
        using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
        {
            yield return BattleStarter.Instance.StartAiBattle(AiBattleDifficulty.Normal, () => SceneManager.LoadScene(Scene.Battle.ToString()), BattleType.CPU);
        }
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
