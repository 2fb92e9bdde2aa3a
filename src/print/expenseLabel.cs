/*
 * Holds a label's English and Chinese text, the font size for each, and an optional remark. All
 * values are set once by a constructor and exposed read-only.
 */
namespace Front.print
{
    public class expenseLabel
    {
        private string enText = "";
        private string zhText = "";
        private string remark = "";
        /// <summary>
        /// Every constructor assigns both sizes, so these defaults of 8 are always overwritten.
        /// </summary>
        private float enSize = 8f;
        private float zhSize = 8f;
        /// <summary>
        /// Passes an empty remark to the five-argument constructor, so Remark is never null from
        /// this path.
        /// </summary>
        public expenseLabel(string en,string zh,float enS,float zhS):this(en,zh,enS,zhS,""){
        }
        public expenseLabel(string en, string zh, float enS, float zhS,string rem)
        {
            enText = en;
            zhText = zh;
            enSize = enS;
            zhSize = zhS;
            remark = rem;
        }
        public string EnText
        {
            get
            {
                return enText;
            }
        }
        public string ZhText
        {
            get
            {
                return zhText;
            }
        }
        public float EnSize
        {
            get
            {
                return enSize;
            }
        }
        public float ZhSize
        {
            get
            {
                return zhSize;
            }
        }

        public string Remark
        {
            get
            {
                return remark;
            }
        }
    }
}
