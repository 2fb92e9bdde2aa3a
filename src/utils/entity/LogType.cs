namespace Front.utils.entity
{
    /// <summary>
    /// Log levels passed to addLog as an int.
    /// </summary>
    public enum LogType
    {
        ERROR = 4
    }
}
