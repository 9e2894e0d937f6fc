/*
 * Reads a string as a flag: blank, "0" or "false" in any casing give false, and anything else,
 * even "no", gives true.
 */
namespace SelreRex.Extensions
{
    public static class BooleanExtensions
    {
        public static bool Parse(this string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Equals("0") || value.ToLower().Equals("false"))
                return false;
            return true;
        }
    }
}
