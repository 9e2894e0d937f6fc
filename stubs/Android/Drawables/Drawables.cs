// Stand-in for Mono.Android's Android.Graphics.Drawables: Drawable, ColorDrawable, GradientDrawable, BitmapDrawable (state only, no drawing).
using Android.Graphics;

namespace Android.Graphics.Drawables
{
    public enum ShapeType
    {
        Rectangle = 0,
        Oval = 1,
        Line = 2,
        Ring = 3
    }

    public class Drawable : Java.Lang.Object
    {
        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public int Alpha { get; set; } = 255;

        /// <summary>Stand-in: the drawable resource this came from, if any.</summary>
        public string ResourceName { get; set; }

        /// <summary>Stand-in: a colour filter was set and not cleared.</summary>
        public bool HasColorFilter { get; set; }

        public void ClearColorFilter()
        {
            HasColorFilter = false;
        }

        public void SetAlpha(int alpha)
        {
            Alpha = alpha;
        }

        /// <summary>Stand-in: the colour this drawable fills with, if it is a plain one.</summary>
        public virtual Color? FillColor => null;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable()
        {
        }

        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override Color? FillColor => Color;
    }

    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }

        public Color Color { get; private set; }

        public float CornerRadius { get; private set; }

        public int StrokeWidth { get; private set; }

        public Color StrokeColor { get; private set; }

        public override Color? FillColor => Color;

        public void SetShape(ShapeType shape)
        {
            Shape = shape;
        }

        public void SetColor(Color color)
        {
            Color = color;
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
        }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        /// <summary>
        /// The resources argument is ignored, so the intrinsic size is the bitmap's raw pixel size,
        /// where Android scales it by display density.
        /// </summary>
        public BitmapDrawable(Android.Content.Res.Resources resources, Bitmap bitmap) : this(bitmap)
        {
        }

        public Bitmap Bitmap { get; }

        public override int IntrinsicWidth => Bitmap?.Width ?? -1;

        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }
}
