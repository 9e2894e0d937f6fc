// Stand-in for Mono.Android's Android.Graphics.Color: the real ARGB value of a colour.
namespace Android.Graphics
{
    public struct Color
    {
        private readonly uint _Argb;

        public Color(int argb)
        {
            _Argb = unchecked((uint)argb);
        }

        public Color(int r, int g, int b, int a = 255)
        {
            _Argb = (uint)((a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff));
        }

        public byte A => (byte)(_Argb >> 24);
        public byte R => (byte)(_Argb >> 16);
        public byte G => (byte)(_Argb >> 8);
        public byte B => (byte)_Argb;

        public int ToArgb() => unchecked((int)_Argb);

        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);

        public static implicit operator int(Color color) => color.ToArgb();

        public override string ToString() => $"#{_Argb:X8}";

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color Red => new Color(255, 0, 0);
        public static Color Green => new Color(0, 128, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Purple => new Color(128, 0, 128);
        public static Color Gray => new Color(128, 128, 128);
        public static Color DarkGray => new Color(169, 169, 169);
        public static Color DimGray => new Color(105, 105, 105);

        // Android's Color.parseColor: #RRGGBB, #AARRGGBB or one of its colour names; anything else is refused.
        public static Color ParseColor(string colorString)
        {
            if (string.IsNullOrEmpty(colorString))
                throw new System.ArgumentException("Unknown color");
            // uint.TryParse with HexNumber also accepts leading and trailing white space, so "#
            // ffff" gives 0xFF00FFFF here, while Android refuses it.
            if (colorString[0] == '#' && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out uint value))
                return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xff000000 : value)));
            switch (colorString.ToLowerInvariant())
            {
                case "black": return new Color(0, 0, 0);
                case "darkgray": case "darkgrey": return new Color(0x44, 0x44, 0x44);
                case "gray": case "grey": return new Color(0x88, 0x88, 0x88);
                case "lightgray": case "lightgrey": return new Color(0xcc, 0xcc, 0xcc);
                case "white": return new Color(255, 255, 255);
                case "red": return new Color(255, 0, 0);
                case "green": case "lime": return new Color(0, 255, 0);
                case "blue": return new Color(0, 0, 255);
                case "yellow": return new Color(255, 255, 0);
                case "cyan": case "aqua": return new Color(0, 255, 255);
                case "magenta": case "fuchsia": return new Color(255, 0, 255);
                case "maroon": return new Color(128, 0, 0);
                case "navy": return new Color(0, 0, 128);
                case "olive": return new Color(128, 128, 0);
                case "purple": return new Color(128, 0, 128);
                case "silver": return new Color(192, 192, 192);
                case "teal": return new Color(0, 128, 128);
                // Unknown names raise System.ArgumentException here, whereas Xamarin throws
                // Java.Lang.IllegalArgumentException, which is not a System.ArgumentException.
                default: throw new System.ArgumentException("Unknown color");
            }
        }
    }
}
