/*
 * Defines three script commands: telop in and telop out, which drive the story frame, and Pulse,
 * which only logs.
 */
using Assets;
using UnityEngine;

public class AdvCommandTelopIn : Utage.AdvCommand
{
    Utage.AdvStoryFrame storyFrame;

    public AdvCommandTelopIn(Utage.StringGridRow row, Utage.AdvStoryFrame setStoryFrame) : base(row)
    {
        storyFrame = setStoryFrame;
    }

    /// <summary>
    /// 実行
    /// </summary>
    public override void DoCommand(Utage.AdvEngine engine)
    {
        Debug.Log("TelopIn");

        // テロップセット
        storyFrame.SetStoryName(ParseCell<string>(Utage.AdvColumnName.Storage));

        // telopアニメします
        storyFrame.FrameIn();
    }
}

public class AdvCommandTelopOut : Utage.AdvCommand
{
    Utage.AdvStoryFrame storyFrame;

    public AdvCommandTelopOut(Utage.StringGridRow row, Utage.AdvStoryFrame setStoryFrame) : base(row)
    {
        storyFrame = setStoryFrame;

    }

    /// <summary>
    /// 実行
    /// </summary>
    public override void DoCommand(Utage.AdvEngine engine)
    {
        Debug.Log("TelopOut");

        // アニメ終了させます
        storyFrame.FrameOut();
    }
}

/// <summary>
/// It only writes a log line and has no effect on the engine.
/// </summary>
public class AdvCommandPulse : Utage.AdvCommand
{
    public AdvCommandPulse(Utage.StringGridRow row) : base(row)
    {
    }

    public override void DoCommand(Utage.AdvEngine engine)
    {
        Debug.Log("Pulse");
    }
}
