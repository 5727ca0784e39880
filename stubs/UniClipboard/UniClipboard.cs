// Stand-in for the UniClipboard plug-in (system clipboard access); the copied text stays in memory.
public static class UniClipboard
{
    /// <summary>What the game last copied.</summary>
    public static string text = string.Empty;

    public static void SetText(string str)
    {
        text = str;
    }
}
