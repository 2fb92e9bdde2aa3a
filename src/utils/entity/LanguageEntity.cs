namespace Front.utils.entity
{
    /// <summary>
    /// A language of the store, e.g. code "en" or "zh-hans".
    /// </summary>
    public class LanguageEntity
    {
        public long id;
        public string code;
    }
}
