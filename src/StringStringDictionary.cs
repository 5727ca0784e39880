using System;
using System.Collections.Generic;

/// <summary>
/// A string-to-string table that can sit in a serialized field.
/// </summary>
[Serializable]
public class StringStringDictionary : Dictionary<string, string>
{
}
