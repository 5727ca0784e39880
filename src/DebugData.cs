/// <summary>
/// Scene singleton holding the debug battle settings that the debug rows display and that battle
/// creation requests send.
/// </summary>
public class DebugData : SingletonMonoBehaviour<DebugData>
{
    public bool isDebugMode;

    public bool isShuffle = false;

    public int myEnergy   = 0;
    public int enemyEnergy= 0;
    public int myLife     = 7000;
    public int enemyLife  = 7000;
}
