// Stand-in for the outside library EmicroWin (class F), written from what the program calls.
using System.Resources;

namespace EmicroWin
{
    /// <summary>
    /// Library-wide settings: the score value the program hands over at start, and the library's
    /// own strings (Strings.resx, e.g. "EmicroWin.SearchText").
    /// </summary>
    public static class F
    {
        public static double _WindowsScoreValue;

        public static ResourceManager _resourceManager = new ResourceManager("EmicroWin.Strings", typeof(F).Assembly);
    }
}
