namespace Front.utils.entity
{
    /// <summary>
    /// One log message. UserConfig.getBaseLogMsg fills the store id, version and time; the caller
    /// sets content.
    /// </summary>
    public class LogMsg
    {
        public string content;
        public long merchantId;
        public string version;
        public string time;
    }
}
