namespace Zalbemex.TraceAnalyzer.Common
{
    public class NameFormatter
    {
        /// <summary>
        /// Format leading and trailing slashes from a file name
        /// </summary>
        /// <param name="text">text to format</param>
        /// <returns>formatted text</returns>
        public static string Format(string text)
        {
            // Whitespace is trimmed first, so " /a/ " becomes "a". A null text throws here.
            string result = text.Trim();
            return result.Trim('\\', '/');
        }
    }
}
