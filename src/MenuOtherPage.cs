/// <summary>
/// The "other" page of the menu; like the settings page it holds no link that the game names, only its title, help and back.
/// </summary>
public class MenuOtherPage : MenuSettingPage
{
}
