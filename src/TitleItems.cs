/*
 * Fills one row of a title picker in which each row shows several titles, one per child object.
 * Row count starts at title index count times the number of children, and children past the end of
 * displayingTitles stay hidden. Tapping a title stores its id in the repository's editingTitleIds
 * pair, as the first or second element depending on its BeforeAfterFlg.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TitleItems : MonoBehaviour, IScrollItem
{
    [SerializeField] private GameObject[] _children;

    void Start()
    {
    }

    public void UpdateItem(int count)
    {
        var titles = UserDataRepository.Instance.displayingTitles;
        // With 3 children, row 2 covers titles 6, 7 and 8.
        var nowTitleNum = _children.Length * count;
        for (int i = 0; i < _children.Length; i++)
        {
            _children[i].gameObject.SetActive(false);
            if (nowTitleNum + i >= titles.Length)
            {
                continue;
            }

            var title = titles[nowTitleNum + i];

            var text = _children[i].GetComponentInChildren<Text>();
            // Best fit can shrink the text but never past the set font size, and it is on only for
            // titles longer than 6 characters.
            text.resizeTextMaxSize = text.fontSize;
            text.text = title.GetTitleMaster().Title;
            text.resizeTextForBestFit = (text.text.Length > 6);

            // Listeners are cleared first; otherwise a reused row would keep handlers from earlier
            // titles and one tap would apply all of them.
            _children[i].GetComponentInChildren<Button>().onClick.RemoveAllListeners();
            _children[i].GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                // Flag 1 replaces Item1 and keeps Item2; flag 2 replaces Item2 and keeps Item1;
                // any other value changes nothing.
                if (title.GetTitleMaster().BeforeAfterFlg == 1)
                {
                    UserDataRepository.Instance.editingTitleIds =
                        new UniRx.Tuple<int, int>(title.TitleId,
                            UserDataRepository.Instance.editingTitleIds.Item2);
                }
                else if (title.GetTitleMaster().BeforeAfterFlg == 2)
                {
                    UserDataRepository.Instance.editingTitleIds =
                        new UniRx.Tuple<int, int>(
                            UserDataRepository.Instance.editingTitleIds.Item1,
                            title.TitleId);
                }
            });
            _children[i].gameObject.SetActive(true);
        }
    }
}
