using UnityEngine;

/// <summary>
/// Empty marker component for the emote list area.
/// </summary>
public class EmoteListArea : MonoBehaviour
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
