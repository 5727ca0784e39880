using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An int-to-sprite table that can sit in a serialized field.
/// </summary>
[Serializable]
public class IntSpriteDictionary : Dictionary<int, Sprite>
{
}
