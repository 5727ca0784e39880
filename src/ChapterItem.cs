/*
 * Scroll-list entry for one chapter. UpdateItem looks up the chapter at the given index in
 * displayingChapters, picks a badge from the states of that chapter's quests and loads the chapter
 * background. The button opens the story list filtered to the stored chapter id.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Linq;

public class ChapterItem : MonoBehaviour, IScrollItem
{
    [SerializeField]
    private Image _image;

    [SerializeField]
    private UI_SpriteSwitch _imageList;

    [SerializeField]
    private Button _button;

    private int _chapterId;

    void Start()
    {
        _button.OnClickAsObservable().Subscribe(_ => { SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloStoryList, true, new SoloStoryListPageData() { displayType = SoloStoryListPage.DisplayType.Chapter, chapterId = _chapterId }); })
            .AddTo(this.gameObject);
    }

    public void UpdateItem(int count)
    {
        var index = count;
        var chapter = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingChapters[index];
        // Quests are matched by chapter master. The badge shows sprite 0 if any quest has state 0,
        // otherwise sprite 1 if every quest has state 2, and otherwise stays hidden. An empty
        // quest set makes All true, so a chapter with no quests gets sprite 1.
        var quests = SingletonMonoBehaviour<UserDataRepository>.Instance.quests.Where(x => x.GetChapterMaster() == chapter);

        _imageList.gameObject.SetActive(false);

        if (quests.Any(x => x.State == 0))
        {
            _imageList.Change(0);
            _imageList.gameObject.SetActive(true);
        }
        else
        if (quests.All(x => x.State == 2))
        {
            _imageList.Change(1);
            _imageList.gameObject.SetActive(true);
        }

        // Chapterの背景セットする
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(chapter.ImgPath, ImageSize.UnSpecified, _image).Subscribe();
        _chapterId = chapter.Id;
    }
}
