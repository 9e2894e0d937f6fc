// Stand-in for Mono.Android's Android.Graphics.Typeface: keeps the family name and style it was created with.
namespace Android.Graphics
{
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface
    {
        public string FamilyName { get; }
        public TypefaceStyle Style { get; }
        public bool IsBold => (Style & TypefaceStyle.Bold) != 0;
        public bool IsItalic => (Style & TypefaceStyle.Italic) != 0;

        private Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            // Keeps any name, where Android uses the default font for a null or unknown family.
            return new Typeface(familyName, style);
        }
    }
}
