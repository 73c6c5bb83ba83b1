// Stand-in for the maker's diagnosis framework: the live exception list and its entries.
using System.Collections.Concurrent;
using Xmas12.Common;

namespace Xmas12.Common
{
    public enum ExceptionLogLevel
    {
        ExceptionBitIndex,
        WarningBitIndex,
    }
}

namespace Xmas12.Diagnosis
{
    public class ExceptionManager
    {
        public ConcurrentDictionary<int, ExceptionInfo> ExceptionDictionary { get; } = new ConcurrentDictionary<int, ExceptionInfo>();
    }

    public class ExceptionInfo
    {
        public ExceptionLogLevel Loglevel { get; set; }
        public int ErrorCode { get; set; }
        public int ExceptionLevel { get; set; }
        public string[] Params { get; set; }
        public DateTime ExceptionDateTime { get; set; }
    }
}
