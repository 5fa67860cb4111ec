namespace ISOCraft.Android.Utils;

public static class ExceptionExtensions
{
    public static void PrintStackTrace(this System.Exception e) => Console.Error.WriteLine(e);
}
