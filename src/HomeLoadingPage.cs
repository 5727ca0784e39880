/// <summary>
/// The data download inside the Home scene, after HomeInitPage's confirm: the asset-bundle patch
/// with its progress and tips, as LoadingPage does in the title, then the Home page.
/// </summary>
public class HomeLoadingPage : LoadingPage
{
    protected override void OnDownloaded()
    {
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.Home, false);
    }
}
