/*
 * Lowers a string's first letter ("FontSize" to "fontSize"), lowers an all-uppercase string
 * entirely ("ID" to "id"), and returns blank input unchanged.
 */
namespace SelreRex.Extensions
{
    public static class StringExtensions
    {
        public static string FirstToLower(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return str;
            if (str.ToUpper().Equals(str)) return str.ToLower();
            return string.Format("{0}{1}", str.Substring(0, 1).ToLower(), str.Substring(1));
        }
    }
}
