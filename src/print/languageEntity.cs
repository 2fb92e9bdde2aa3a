/*
 * Read-only pairing of a language name with a numeric id, both fixed by the constructor.
 */
namespace Front.print
{
    public class languageEntity
    {
        private string _lanuage = "";

        public string Language
        {
            get { return _lanuage; }
        }
        private int _languageId;

        public int LanguageId
        {
            get { return _languageId; }
        }
        public languageEntity(string lang, int id)
        {
            _lanuage = lang;
            _languageId = id;
        }
    }
}
