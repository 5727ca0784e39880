/// <summary>
/// Shows a cumulative reward tier labelled with its Min count over two lines in winMin. It adds one
/// reward entry per item through the base and then starts the layout refit.
/// </summary>
public class EventTotalRewardItem : RewardListItemBase
{
    [UnityEngine.SerializeField] UnityEngine.UI.Text winMin;

    public void UpdateTotalReward(RewardListModel model)
    {
        var reward = model;
        winMin.text = string.Format("{0}体\n撃退", reward.Min);
        for (var i = 0; i < reward.rewards.Length; i++) Instantiate(model.rewards[i]);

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
