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
    }
}
