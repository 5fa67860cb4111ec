namespace ISOCraft.Android.Utils;

public static class DateUtils
{
    public static string GetDate(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.ToString("yyyy-MM-dd HH:mm");
}
