// Stand-in for Mono.Android's Android.Graphics.Canvas: takes a view's drawing calls and keeps only the colour of each path drawn.
using System.Collections.Generic;

namespace Android.Graphics
{
    public class Canvas
    {
        /// <summary>Stand-in: the paint colour of each path drawn, in order.</summary>
        public List<Color> PathColors { get; } = new List<Color>();

        public void DrawColor(Color color)
        {
        }

        public void Rotate(float degrees, float px, float py)
        {
        }

        public void DrawPath(Path path, Paint paint)
        {
            PathColors.Add(paint.Color);
        }
    }
}
