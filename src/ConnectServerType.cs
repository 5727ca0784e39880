/// <summary>
/// Names the server environments to connect to, as plain values.
/// </summary>
public enum ConnectServerType
{
    Debug,
    Develop,
    Staging,
    Examination,
    Product,
}
