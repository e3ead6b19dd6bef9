// Stand-in for the UniClipboard plug-in (the device clipboard): one text kept in the process, which
// the host or a test may also set or read through the same calls.
public static class UniClipboard
{
    static string text = string.Empty;

    public static string GetText() => text;

    public static void SetText(string value) => text = value ?? string.Empty;
}
