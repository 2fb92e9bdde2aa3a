using System.Collections;

namespace Front.utils
{
    public static class ArrayListUtil
    {
        /// <summary>
        /// A new list with each value once, in the order of its first appearance.
        /// </summary>
        public static ArrayList RemoveDuplicates(ArrayList list)
        {
            ArrayList result = new ArrayList();
            foreach (object item in list)
            {
                if (!result.Contains(item))
                {
                    result.Add(item);
                }
            }
            return result;
        }
    }
}
