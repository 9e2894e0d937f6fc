// Stand-in for Mono.Android's Android.Graphics.Paint: keeps its colour, stroke width and style.
namespace Android.Graphics
{
    public class Paint
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        private Style _Style = Style.Fill;

        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }

        public void SetStyle(Style style)
        {
            _Style = style;
        }

        public Style GetStyle()
        {
            return _Style;
        }
    }
}
