using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps a list so JsonUtility can read and write it: {"target":[...]}.
/// </summary>
[Serializable]
public class Serialization<T>
{
    [SerializeField]
    private List<T> target;

    public Serialization(List<T> target)
    {
        this.target = target;
    }

    public List<T> ToList()
    {
        return target;
    }
}
