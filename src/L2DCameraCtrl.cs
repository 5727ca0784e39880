/// <summary>
/// The camera that frames the Live2D model; pages move its transform.
/// </summary>
public class L2DCameraCtrl : SingletonMonoBehaviour<L2DCameraCtrl>
{
}
