using UnityEngine;

/// <summary>
/// Empty marker component for the emote set area.
/// </summary>
public class EmoteDeckArea : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
		
    }

    // Update is called once per frame
    void Update()
    {
		
    }
}
