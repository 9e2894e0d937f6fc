// Stand-in for Mono.Android's Android.Graphics.Path: takes the figure's calls; keeps only whether it is empty.
namespace Android.Graphics
{
    public class Path
    {
        public enum Direction
        {
            Cw,
            Ccw
        }

        public bool IsEmpty { get; private set; } = true;

        public void MoveTo(float x, float y)
        {
        }

        public void LineTo(float x, float y)
        {
            IsEmpty = false;
        }

        public void Close()
        {
        }

        public void AddCircle(float x, float y, float radius, Direction dir)
        {
            IsEmpty = false;
        }
    }
}
