/*
 * Base for reward list rows. Subclasses call Instantiate once per reward to clone the prototype
 * under the parent with its icon and label, then start Wait so the content size fitter runs again.
 */
using UniRx;
using System.Linq;

public class RewardListItemBase : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField] UnityEngine.GameObject _rewardProto;
    [UnityEngine.SerializeField] UnityEngine.Transform _rewardParent;
    [UnityEngine.SerializeField] UnityEngine.UI.ContentSizeFitter contentSizeFitter;

    protected virtual System.Collections.IEnumerator Wait()
    {
        // Switching the fitter off, turning it back on after the frame ends and calling
        // SetLayoutVertical makes it resize to the rows added this frame.
        contentSizeFitter.enabled = false;
        yield return new UnityEngine.WaitForEndOfFrame();
        contentSizeFitter.enabled = true;
        contentSizeFitter.SetLayoutVertical();
    }

    protected virtual void Instantiate(UserItemModel model)
    {
        var reward = UnityEngine.Object.Instantiate(_rewardProto);

        // SetParent keeps the world transform by default, so scale and local position are reset
        // afterwards.
        reward.transform.SetParent(_rewardParent);
        reward.transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        reward.transform.localPosition = UnityEngine.Vector3.zero;

        reward.SetActive(true);
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable
            (reward.GetComponentInChildren<UnityEngine.UI.Image>(),
            model.ItemType, model.ItemId, ImageSize.UnSpecified).Subscribe();

        if (model.ItemType == 2)
        {
            // Card rewards, item type 2, take their reading from the master card with the same ID.
            // A non-empty reading is appended in parentheses at size 15.
            var ruby = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == model.ItemId).Ruby;

            if (string.IsNullOrEmpty(ruby))
            {
                reward.GetComponentInChildren<UnityEngine.UI.Text>().text = $"{model.ItemName} x{model.Num}";
            }
            else
            {
                reward.GetComponentInChildren<UnityEngine.UI.Text>().text = $"{model.ItemName}<size=15>({ruby})</size> x{model.Num}";
            }
        }
        else
        {
            reward.GetComponentInChildren<UnityEngine.UI.Text>().text = $"{model.ItemName} x{model.Num}";
        }
    }
}
