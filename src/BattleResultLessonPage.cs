/*
 * Shows the first reward item from the lesson result, an icon plus a "×count" text. If the result
 * has no items the page hides itself straight away, and every hide, whether from that or from the
 * close button, loads the Home scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

using UnityEngine.SceneManagement;

public class BattleResultLessonPage : PagePresenter
{
    [SerializeField]
    Button closeButton = default;
    [SerializeField]
    BattleResultLessonUI resultUI = default;

    void Start()
    {
        closeButton
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                UIManager.Instance.HidePage();                    
            })
            .AddTo(gameObject);
    }

    void Display()
    {
        // The root object is hidden when there is nothing to show, before the page hides itself.
        resultUI.uiObject.SetActive(IsDispPage());
        if(!IsDispPage()) {
            UIManager.Instance.HidePage();
            return;
        }                        

        SetInfo();        
    }

    void SetInfo()
    {           
        // Only Items[0] is shown; IsDispPage has already made sure at least one item exists.
        resultUI.rewardNum.text = "×" + UserDataRepository.Instance.lessonResult.Items[0].ItemNum.ToString();
        AssetLoader.Instance.SetTextureAsObservable(resultUI.rewardIcon,UserDataRepository.Instance.lessonResult.Items[0].ItemType,UserDataRepository.Instance.lessonResult.Items[0].ItemId)
            .Subscribe();
    }

    bool IsDispPage()
    {
        // A missing result, a null item array or an empty one all count as nothing to show.
        if(UserDataRepository.Instance.lessonResult == null || UserDataRepository.Instance.lessonResult.Items == null || UserDataRepository.Instance.lessonResult.Items.Length < 1)
            return false;

        return true;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        Display();
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();
        // Runs on every hide, so closing this page always returns to Home.
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scene.Home.ToString()); 
    }
}
