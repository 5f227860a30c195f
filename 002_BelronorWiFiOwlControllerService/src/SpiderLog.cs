namespace Belronor.WiFiOwl.ControllerService
{
    /// <summary>
    /// A spider log file found by CleanSpiderLogs: its path and its size in bytes.
    /// </summary>
    internal class SpiderLog
    {
        public SpiderLog(string filePath, long size)
        {
            FilePath = filePath;
            Size = size;
        }

        public readonly string FilePath;
        public readonly long Size;
    }
}
