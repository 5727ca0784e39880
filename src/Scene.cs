/// <summary>
/// Names the game's scenes and declares a parameterless callback for a finished power-up effect.
/// </summary>
public enum Scene
{
    Title,
    Home,
    Battle,
    Adventure,
    EndAdventure,
}

public delegate void PowerupEffectFinishCallBack();
