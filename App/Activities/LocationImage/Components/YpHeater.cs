/*
 * Draws a heater symbol by hand: a filled circle, an outline and a zigzag line, coloured from the
 * heater view model and turned by its orientation. The constructor places and sizes the view in
 * pixels from the model. Bindings trigger a redraw when CurrentColor changes and toggle visibility
 * on IsVisible. OnDraw reads the model's colours on every pass, so a colour change only needs to
 * invalidate the view.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Activities.LocationImage;
using GalaSoft.MvvmLight.Helpers;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;

using Path = Android.Graphics.Path;

namespace App.Activities.LocationImage.Components
{
    public class YpHeater : ImageView, IYpBaseComponent
    {
        public YpHeater(Context context, YPScreenViewModel screenViewModel, ref YPHeaterViewModel viewModel,
            ref List<Binding> bindings) : base(context)
        {
            _component = viewModel;
            _density = context.Resources.DisplayMetrics.Density;

            SetX(_component.Left * _density);
            SetY(_component.Top * _density);
            _width = (int) (_component.Width*_density);
            _height = (int) (_component.Height*_density);
            // These pixel sizes are kept in fields because OnDraw uses them to find the centre and
            // radius.
            LayoutParameters = new ViewGroup.LayoutParams(_width, _height);
            
            SetBindings(screenViewModel, ref viewModel, ref bindings);
        }

        private void SetBindings(YPScreenViewModel screenViewModel, ref YPHeaterViewModel viewModel,
            ref List<Binding> bindings)
        {
            var index = screenViewModel.ImageItems.IndexOf(_component);

            bindings.Add(viewModel.SetBinding(() => ((YPHeaterViewModel) screenViewModel.ImageItems[index]).CurrentColor)
                .WhenSourceChanges(SetCurrentColor));
            
            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].IsVisible)
                .WhenSourceChanges(SetVisibility));
        }

        private void SetCurrentColor()
        {
            // Invalidate schedules OnDraw, which picks up the new CurrentColor.
            Invalidate();
        }

        private void SetVisibility()
        {
            Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        protected override void OnDraw(Canvas canvas)
        {
            canvas.DrawColor(Color.ParseColor(_component.BackgroundColor));
            
            var rotate = 0.0f;
            // Right maps to 90, Down to 180 and Left to 270 degrees; any other value leaves no
            // rotation.
            if (_component.Orientation == (int)YPValveSectionOrientations.Right)
                rotate = 90.0f;
            else if (_component.Orientation == (int)YPValveSectionOrientations.Down)
                rotate = 180.0f;
            else if (_component.Orientation == (int)YPValveSectionOrientations.Left)
                rotate = 270.0f;
            // The rotation pivots on the centre so the circle stays put while the zigzag turns.
            // Integer division floors odd sizes, e.g. 49 / 2 = 24.
            canvas.Rotate(rotate, _width/2, _height/2);            

            var paint = new Paint();

            // Fill the circle
            var circlePath = new Path();
            // The radius is half the height, so the circle spans the view's full height.
            circlePath.AddCircle(_width/2, _height/2, _height/2, Path.Direction.Cw);
            paint.Color = Color.ParseColor(_component.ComponentColor);
            paint.SetStyle(Paint.Style.Fill);
            canvas.DrawPath(circlePath, paint);

            // Draw the circle outline
            paint.StrokeWidth = _density;
            // The outline and the zigzag both use CurrentColor, so the binding recolours them
            // while the fill keeps ComponentColor.
            paint.Color = Color.ParseColor(_component.CurrentColor);
            paint.SetStyle(Paint.Style.Stroke);
            canvas.DrawPath(circlePath, paint);

            // Draw the heater in the middle
            var offHeaterPath = new Path();
            // The zigzag uses fixed dp coordinates between 4 and 20, independent of Width and
            // Height, and runs from lower left to upper right. At density 2 it spans from (8, 40)
            // to (40, 8) px.
            offHeaterPath.MoveTo(4*_density, 20*_density);
            offHeaterPath.LineTo(8*_density, 16*_density);
            offHeaterPath.LineTo(8*_density, 8*_density);
            offHeaterPath.LineTo(16*_density, 16*_density);
            offHeaterPath.LineTo(16*_density, 8*_density);
            offHeaterPath.LineTo(20*_density, 4*_density);
            paint.Color = Color.ParseColor(_component.CurrentColor);
            paint.SetStyle(Paint.Style.Stroke);
            canvas.DrawPath(offHeaterPath, paint);
        }

        private YPHeaterViewModel _component;
        private float _density;
        private int _width;
        private int _height;
    }
}
