// Stand-in for Mono.Android's Android.Graphics.Matrix: a 3x3 affine matrix whose values can be read back.
namespace Android.Graphics
{
    public class Matrix
    {
        // row by row: scaleX, skewX, transX, skewY, scaleY, transY, persp0, persp1, persp2
        private readonly float[] _Values = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };

        public void SetTranslate(float dx, float dy)
        {
            float[] identity = { 1, 0, dx, 0, 1, dy, 0, 0, 1 };
            identity.CopyTo(_Values, 0);
        }

        public bool PostTranslate(float dx, float dy)
        {
            PostConcat(new float[] { 1, 0, dx, 0, 1, dy, 0, 0, 1 });
            return true;
        }

        public bool PostScale(float sx, float sy, float px, float py)
        {
            PostConcat(new float[] { sx, 0, px - sx * px, 0, sy, py - sy * py, 0, 0, 1 });
            return true;
        }

        public void GetValues(float[] values)
        {
            _Values.CopyTo(values, 0);
        }

        private void PostConcat(float[] other)
        {
            var result = new float[9];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    result[r * 3 + c] = other[r * 3] * _Values[c] + other[r * 3 + 1] * _Values[3 + c] + other[r * 3 + 2] * _Values[6 + c];
            result.CopyTo(_Values, 0);
        }
    }
}
