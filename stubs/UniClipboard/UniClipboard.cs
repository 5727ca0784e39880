// Stand-in for the UniClipboard plug-in (system clipboard access); the copied text stays in memory.
public static class UniClipboard
{
    static string text = string.Empty;

    public static void SetText(string str)
    {
        text = str;
    }

    public static string GetText()
    {
        return text;
    }
}
