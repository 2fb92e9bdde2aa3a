namespace Front.utils.helper
{
    public class LogCodeHelper
    {
        /// <summary>
        /// Log codes of the ticket renderer, passed to addLog as an int.
        /// </summary>
        public enum LogCode
        {
            PrinterBlockImageS = 101,
            PrinterImageS = 102
        }
    }
}
