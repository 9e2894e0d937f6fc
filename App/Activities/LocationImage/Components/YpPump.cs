/*
 * Draws a pump symbol as a custom Android view. Its position and size come from a pump view model
 * in density-independent units, scaled by the display density. The constructor converts the
 * geometry to pixel fields, then registers two bindings on the screen's item list: a change of the
 * current color causes a redraw, and a change of visibility shows or hides the view. OnDraw fills
 * the background, rotates the canvas to the orientation, then paints a filled circle, its outline
 * and a triangle.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.Content;
using Android.Graphics;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;

namespace App.Activities.LocationImage.Components
{
    public class YpPump : View, IYpBaseComponent
    {
        private YPPumpViewModel _component;
        private float _density;
        private int _width;
        private int _height;
        private string _currentColor;

        public YpPump(Context context, YPScreenViewModel screenViewModel, ref YPPumpViewModel viewModel, ref List<Binding> bindings) : base(context)
        {
            _component = viewModel;
            _density = context.Resources.DisplayMetrics.Density;
            SetX(_component.Left * _density);
            SetY(_component.Top * _density);
            // Pixel sizes are truncated to int; for example, Width 32 at density 2.0 gives 64.
            _width = (int) (_component.Width * _density);
            _height = (int) (_component.Height * _density);
            LayoutParameters = new ViewGroup.LayoutParams(_width, _height);

            _currentColor = _component.CurrentColor;

            SetBindings(screenViewModel, ref viewModel, ref bindings);
        }

        private void SetBindings(YPScreenViewModel screenViewModel, ref YPPumpViewModel viewModel, ref List<Binding> bindings)
        {
            // The bindings read the item at this captured position, so they assume the component
            // stays at the same place in ImageItems.
            var index = screenViewModel.ImageItems.IndexOf(_component);

            // The item is cast back to YPPumpViewModel to reach CurrentColor. The handler only
            // invalidates, because OnDraw reads the colors from _component itself.
            bindings.Add(viewModel.SetBinding(() => ((YPPumpViewModel)screenViewModel.ImageItems[index]).CurrentColor).WhenSourceChanges(SetCurrentColor));
            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].IsVisible).WhenSourceChanges(SetVisibility));
        }

        private void SetVisibility()
        {
            Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        protected override void OnDraw(Canvas canvas)
        {
            canvas.DrawColor(Color.ParseColor(_component.BackgroundColor));

            // Orientation becomes a clockwise rotation: Right 90, Down 180, Left 270. Any other
            // value leaves 0.
            var rotationDegree = 0f;
            if (_component.Orientation == (int)YPValveSectionOrientations.Right)
            {
                rotationDegree = 90;
            }
            else if (_component.Orientation == (int)YPValveSectionOrientations.Down)
            {
                rotationDegree = 180;
            }
            else if (_component.Orientation == (int)YPValveSectionOrientations.Left)
            {
                rotationDegree = 270;
            }

            // The rotation pivots on the view centre, computed with integer division, so a width
            // of 65 pivots at 32.
            canvas.Rotate(rotationDegree, _width / 2, _height / 2);

            Paint paint = new Paint();
            Path path = new Path();
            // The radius is half the height, so the circle spans the full height around the
            // centre.
            path.AddCircle(_width / 2, _height / 2, _height / 2, Path.Direction.Cw);
            paint.Color = Color.ParseColor(_component.ComponentColor);
            paint.SetStyle(Paint.Style.Fill);
            canvas.DrawPath(path, paint);

            // The outline is one dp wide in pixels and is drawn in the current color over the
            // component-color fill.
            paint.StrokeWidth = _density;
            paint.Color = Color.ParseColor(_component.CurrentColor);
            paint.SetStyle(Paint.Style.Stroke);
            canvas.DrawPath(path, paint);

            Path path2 = new Path();
            // The triangle's base corners are inset Width/10.67 from each side at Height/5.33
            // above the bottom, with the apex at top centre. For a 32 by 32 item at density 1 the
            // points are (3, 26), (16, 0) and (29, 26). It is filled with the current color.
            path2.MoveTo(_component.Width / 10.67f * _density, (_component.Height - _component.Height / 5.33f) * _density);
            path2.LineTo(_component.Width * _density / 2f, 0);
            path2.LineTo((_component.Width - _component.Width / 10.67f) * _density, (_component.Height - _component.Height / 5.33f) * _density);
            path2.Close();
            paint.SetStyle(Paint.Style.Fill);
            canvas.DrawPath(path2, paint);
        }

        private void SetCurrentColor()
        {
            Invalidate();
        }
    }
}
