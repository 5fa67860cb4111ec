namespace ISOCraft.Utils;

public static class FileUtils
{
    public static string GetExtensionFromFileName(string name)
    {
        int dot = name.LastIndexOf('.');
        return dot < 0 ? "" : name.Substring(dot + 1);
    }
}
