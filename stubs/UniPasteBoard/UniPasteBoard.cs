// Stand-in for the UniPasteBoard clipboard plugin: keeps the clipboard string in memory.
public static class UniPasteBoard
{
    private static string text = string.Empty;

    public static string GetClipBoardString()
    {
        return text;
    }

    public static void SetClipBoardString(string value)
    {
        text = value ?? string.Empty;
    }
}
