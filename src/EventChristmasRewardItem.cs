/// <summary>
/// Shows one reward tier as a Min to Max count range in _upper and adds one reward entry per item
/// through the base class. It then starts the base Wait coroutine so the row's size is fitted again
/// after the frame.
/// </summary>
public class EventChristmasRewardItem : RewardListItemBase
{
#pragma warning disable CS0414
    [UnityEngine.SerializeField] UnityEngine.UI.Text _upper;
#pragma warning restore CS0414

    const string format = "{0}個～{1}個";

    public void UpdateReward(RewardListModel model)
    {
        var reward = model;
        _upper.text = string.Format(format, reward.Min, reward.Max);
        for (var i = 0; i < reward.rewards.Length; i++) Instantiate(reward.rewards[i]);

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
