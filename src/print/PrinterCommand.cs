/*
 * Returns fixed command byte sequences for Printer, built from hex text by
 * StringUtil.StringToByte.
 */
using Front.utils;

namespace Front.print
{
    public class PrinterCommand
    {
        public static byte[] GetPaperCuttingCmd()
        {
            return StringUtil.StringToByte("1D 56 00");
        }

        public static byte[] GetSoundCmd()
        {
            return StringUtil.StringToByte("1B 42 03 05");
        }
    }
}
