using System;
using System.Text;

namespace Front.utils
{
    public static class StringUtil
    {
        /// <summary>
        /// Hex text such as "1B 42 03 05" to its bytes; spaces are ignored.
        /// </summary>
        public static byte[] StringToByte(string hex)
        {
            hex = hex.Replace(" ", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Text that was read as ISO-8859-1 turned back into its bytes and read as encoding.
        /// </summary>
        public static string ConvertISO88591ToEncoding(string text, Encoding encoding)
        {
            return encoding.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(text));
        }

        /// <summary>
        /// Text turned into its Big5 bytes and read as encoding.
        /// </summary>
        public static string ConvertBig5ToEncoding(string text, Encoding encoding)
        {
            return encoding.GetString(Encoding.GetEncoding("big5").GetBytes(text));
        }
    }
}
