/*
 * Holds two named interface colours as static hex colour strings.
 */
namespace DataModel.Common
{
    public class InterfaceColor
    {
        public InterfaceColor() { }

        public static string YP_RED = "#FFde001e";
        public static string YP_BLUE = "#FF237aa5";
    }
}
