namespace Front.utils.entity
{
    /// <summary>
    /// A log entry as the local store keeps it and ApiService.doUploadLog uploads it.
    /// </summary>
    public class LogEntity
    {
        public long id;
        public string module;
        public int code;
        public string content;
        public string createTime;
    }
}
