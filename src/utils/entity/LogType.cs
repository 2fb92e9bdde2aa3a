namespace Front.utils.entity
{
    /// <summary>
    /// Log levels passed to addLog as an int. ERROR is 4, the same code the threads pass as a
    /// literal.
    /// </summary>
    public enum LogType
    {
        ERROR = 4
    }
}
