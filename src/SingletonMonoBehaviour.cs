/*
 * Gives each subclass type one scene instance. Instance finds it with FindObjectOfType on first
 * use and caches it, logging an error and returning null if none exists, and Awake destroys the
 * GameObject of any other copy.
 */
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviourBase where T : MonoBehaviourBase
{
    private static T _instance;
    protected SingletonMonoBehaviour() { }

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                var type = typeof(T);
                _instance = (T)FindObjectOfType(type);
                if (_instance == null)
                {
                    Debug.LogError(type + " をアタッチしているGameObjectはありません");
                }
            }
            return _instance;
        }
    }

    protected virtual void Awake()
    {
        if (this != Instance)
        {
            Destroy(gameObject);
            return;
        }
    }
}
