// Stand-in for Mono.Android's Android.Graphics.Canvas: takes a view's drawing calls and draws nothing.
namespace Android.Graphics
{
    public class Canvas
    {
        public void DrawColor(Color color)
        {
        }

        public void Rotate(float degrees, float px, float py)
        {
        }

        public void DrawPath(Path path, Paint paint)
        {
        }
    }
}
