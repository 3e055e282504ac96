/*
 * Plain holder of the three logger settings; each is false until set.
 */
namespace prirenix.Options
{
    public class StockGlobalOptions : ILoggerOptions
    {
        public bool RotateLog { get; set; }
        public bool DeleteOldLogs { get; set; }
        public bool SaveLog { get; set; }
    }
}
