/// <summary>
/// Shows one ranking reward tier. When Min equals Max, _group is hidden and only _upper shows a
/// single place. Otherwise _group is shown, so Min 4 and Max 10 read as 4位 in _lower and 10位 in
/// _upper. Reward entries are then added and the layout is refitted.
/// </summary>
public class EventHalloweenRankingRewardItem : RewardListItemBase
{
    [UnityEngine.SerializeField] UnityEngine.UI.Text _upper;
    [UnityEngine.SerializeField] UnityEngine.UI.Text _lower;
    [UnityEngine.SerializeField] UnityEngine.GameObject _group;

    public void UpdateRankingReward(RewardListModel model)
    {
        var reward = model;
        if (reward.Min == reward.Max)
        {
            _group.SetActive(false);
        }
        else
        {
            _group.SetActive(true);
            _lower.text = string.Format("{0}位", reward.Min);
        }
        _upper.text = string.Format("{0}位", reward.Max);
        for (var i = 0; i < model.rewards.Length; i++) Instantiate(model.rewards[i]);

        StartCoroutine(Wait());
    }

    protected override System.Collections.IEnumerator Wait()
    {
        return base.Wait();
    }

    protected override void Instantiate(UserItemModel model)
    {
        base.Instantiate(model);
    }

}
