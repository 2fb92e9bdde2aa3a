/*
 * Read-only status option holding a label, Chinese and English text, an integer value and an
 * active flag, all fixed at construction.
 */
namespace Front.print
{
    public class statusEntity
    {
        private string _label = "";

        public string label
        {
            get { return _label; }
        }
        private string _zh = "";

        public string Zh
        {
            get { return _zh; }
        }
        private string _en = "";

        public string En
        {
            get { return _en; }
        }
        private int _value;

        public int Value
        {
            get { return _value; }
        }
        private bool _active;

        public bool Active
        {
            get { return _active; }
        }

        /// <summary>
        /// Arguments map in order to label, Zh, En, Value and Active. Since there are no setters,
        /// they cannot change afterwards.
        /// </summary>
        public statusEntity(string la, string zh, string en, int val, bool ac)
        {
            _label = la;
            _zh = zh;
            _en = en;
            _value = val;
            _active = ac;
        }

    }
}
