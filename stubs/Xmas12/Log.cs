// Stand-in for the maker's logging: errors go to standard error with the time.
namespace Xmas12.Log
{
    public static class LogHelper
    {
        public static void Error(Exception ex)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} ERROR {ex}");
        }
    }
}
