/*
 * Configures one draw button of a gacha detail panel. On click it reports the detail index, a once
 * flag and the detail model cached by SetInformation through onSubmit. The number of digits in the
 * gacha ID chooses the layout. Three- and four-digit IDs write counts into fixed child texts.
 * Other IDs pick a main sprite, and for gachas of type 1 they switch between the Simple and
 * Multiple child groups. Children are found by name, so the chosen path needs its Count, Num, Add,
 * Simple or Multiple children to exist.
 */
using UnityEngine.UI;
using UniRx;
using TMPro;

public class GachaContentPageDetailItem : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Assigned by the owning group; while it is null, clicks do nothing.
    /// </summary>
    public System.Action<int, bool, UserGachaDetailModel> onSubmit;

    [UnityEngine.SerializeField] Button _submit;
    [UnityEngine.SerializeField] UI_SpriteSwitch _main;

    private int _indexCache;
    private bool _isExecOnceCache;
    private UserGachaDetailModel _model;

    private void Start()
    {
        _submit.OnClickAsObservable().Subscribe(_ =>
        {
            OnSubmit();
        }).AddTo(gameObject);
    }

    private void OnSubmit()
    {
        if (onSubmit != null)
        {
            onSubmit(_indexCache, _isExecOnceCache, _model);
        }
    }

    public void SetInformation(int detailIndex, bool isExecOnce, UserGachaDetailModel model)
    {
        // Counts the decimal digits of the ID, so 123 takes the three-digit case and 1234 the
        // four-digit one.
        switch (model.GachaId.ToString().Length)
        {
            case 3:
                _indexCache = detailIndex;
                // In the three- and four-digit cases the isExecOnce argument is ignored and the
                // cached flag is always false.
                _isExecOnceCache = false;
                _model = model;

                var num  = transform.Find("Count").GetComponent<TextMeshProUGUI>();
                var mnum = model.GetMaxExecDrawNumber();
                num.text = mnum.ToString();

                var addCount =  transform.Find("Add").GetComponent<TextMeshProUGUI>();
                // AddCountNum is stored with square brackets. Removing them leaves a single JSON
                // object, so [{"count":1,"num":3}] parses to num 3.
                var addCountValue = UnityEngine.JsonUtility.FromJson<AddCountNum>(model.AddCountNum.Replace("[", string.Empty).Replace("]", string.Empty)).num;
                addCount.text = $"{addCountValue}";

                var allnum = transform.Find("Num").GetComponent<TextMeshProUGUI>();
                // The total is the maximum number of draws times the per-draw Num, so 10 draws of
                // 5 give 50.
                var mallnum = model.GetMaxExecDrawNumber() * model.Num;
                allnum.text = mallnum.ToString();
                break;
            case 4:
                UnityEngine.Debug.Log(model.GachaId);
                _indexCache = detailIndex;
                _isExecOnceCache = false;
                _model = model;

                var ansNum  = transform.Find("Count").GetComponent<TextMeshProUGUI>();
                var ansmnum = model.GetMaxExecDrawNumber();
                ansNum.text = ansmnum.ToString();

                var ansallnum = transform.Find("Num").GetComponent<TextMeshProUGUI>();
                var ansmallnum = model.GetMaxExecDrawNumber() * model.Num;
                ansallnum.text = ansmallnum.ToString();
                break;
            default:
                _indexCache = detailIndex;
                _isExecOnceCache = isExecOnce;
                _model = model;

                // The sprite key is read after the once flag is cached, because GetMainSpriteKey
                // reads that cache.
                _main.Change(GetMainSpriteKey(model));
                if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1)
                {
                    // All children are hidden first, so only the group shown below remains
                    // visible.
                    foreach (UnityEngine.Transform child in transform)
                    {
                        child.gameObject.SetActive(false);
                    }
                    if (model.ItemType == 1)
                    {
                        var obj = transform.Find("Simple").gameObject;
                        obj.SetActive(true);
                        obj.transform.Find("Count").GetComponent<TextMeshProUGUI>().text = (isExecOnce) ? 1.ToString() :model.GetMaxExecDrawNumber().ToString();
                        obj.transform.Find("Num").GetComponent<TextMeshProUGUI>().text   = (isExecOnce) ? model.Num.ToString() : (model.GetMaxExecDrawNumber() * model.Num).ToString();
                    }
                    else
                    {
                        if (isExecOnce)
                        {
                            var obj = transform.Find("Simple").gameObject;
                            obj.SetActive(true);
                            obj.transform.Find("Count").GetComponent<TextMeshProUGUI>().text = (isExecOnce) ? 1.ToString() : model.GetMaxExecDrawNumber().ToString();
                            obj.transform.Find("Num").GetComponent<TextMeshProUGUI>().text   = (isExecOnce) ? model.Num.ToString() : (model.GetMaxExecDrawNumber() * model.Num).ToString();
                        }
                        else
                        {
                            // A multiple draw of an item whose type is not 1 also shows the extra
                            // count from AddCountNum.
                            var addCount2 =  UnityEngine.JsonUtility.FromJson<AddCountNum>(model.AddCountNum.Replace("[", string.Empty).Replace("]", string.Empty)).num;
                            var obj = transform.Find("Multiple").gameObject;
                            obj.SetActive(true);
                            obj.transform.Find("Count").GetComponent<TextMeshProUGUI>().text = (isExecOnce) ? 1.ToString() : model.GetMaxExecDrawNumber().ToString();
                            obj.transform.Find("Add").GetComponent<TextMeshProUGUI>().text   = $"{addCount2}";
                            obj.transform.Find("Num").GetComponent<TextMeshProUGUI>().text   = (isExecOnce) ? model.Num.ToString() : (model.GetMaxExecDrawNumber() * model.Num).ToString();
                        }

                    }
                }
                else
                {
                    // Other gacha types show only the per-draw Num, which is hidden unless Enable
                    // is 1.
                    var count = transform.Find("Num").GetComponent<TextMeshProUGUI>();
                    count.text = model.Num.ToString();
                    count.gameObject.SetActive(model.Enable == 1);
                }
                break;
        }
    }

    private int GetMainSpriteKey(UserGachaDetailModel model)
    {
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1)
        {
            var isNum = (model.ItemType == 1);
            if (model.IsRare != 1)
            {
                // Keys 0 to 2 are normal and 3 to 5 are rare. Within each set, item type 1 takes
                // the first key, then come once and multiple draws. Gachas of other types use 6
                // when enabled and 7 otherwise.
                return isNum ? 0 : _isExecOnceCache == true ? 1 : 2;
            }
            else
            {
                return isNum ? 3 : _isExecOnceCache == true ? 4 : 5;
            }
        }
        else
        {
            return model.Enable == 1 ? 6 : 7;
        }
    }
}

/// <summary>
/// The shape that JsonUtility fills from AddCountNum by matching public field names; only num is
/// read.
/// </summary>
public class AddCountNum 
{
    public int count;
    public int num;
}
