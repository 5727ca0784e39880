using System;

/// <summary>
/// A response whose body only carries what every response carries.
/// </summary>
[Serializable]
public class SerialcodeResponse : ResponseBase
{
}
