/*
 * Draws a valve symbol as a custom Android view, placed and sized from a valve view model and
 * scaled by screen density. The constructor sets position and size, then binds to the model's
 * entry in the screen's image list. Colour changes redraw the view only when the colour string
 * differs, and visibility changes show or collapse it. OnDraw fills the background, rotates the
 * canvas for the orientation, and draws a closed path filled with the current colour and outlined
 * in black.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Runtime;
using Android.Widget;
using Android.Graphics;

using GalaSoft.MvvmLight.Helpers;

using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;

namespace App.Activities.LocationImage.Components
{
	public class YpValve : View, IYpBaseComponent
	{
		#region private members

		private YPValveViewModel _component;
		private float _density;
		string _currentColor;
		private int _width;
		private int _height;

		#endregion

		#region constructors

		public YpValve(Context context, YPScreenViewModel screenViewModel, ref YPValveViewModel viewModel, 
		               ref List<Binding> bindings) : base(context)
		{       
			_component = viewModel;
			_density = context.Resources.DisplayMetrics.Density;

			SetX(_component.Left * _density);
			SetY(_component.Top * _density);

			// Size is converted to whole pixels, so 40 at density 2.5 gives 100; OnDraw uses these
			// values as the rotation pivot.
			_width = (int)(_component.Width * _density);
			_height = (int)(_component.Height * _density);

			this.LayoutParameters = new Android.Views.ViewGroup.LayoutParams(_width, _height);

			SetBindings(screenViewModel, ref viewModel, ref bindings);
		}

		#endregion

		#region methods

		private void SetBindings(YPScreenViewModel screenViewModel, ref YPValveViewModel viewModel, ref List<Binding> bindings)
		{
			// The position is found once and captured, so both bindings read whatever item sits at
			// that index of ImageItems.
			var index = screenViewModel.ImageItems.IndexOf(_component);

			bindings.Add(viewModel.SetBinding(() => ((YPValveViewModel)screenViewModel.ImageItems[index]).CurrentColor, BindingMode.Default).WhenSourceChanges(SetCurrentColor));
			bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].IsVisible, BindingMode.Default).WhenSourceChanges(SetVisibility));
		}

		private void SetVisibility()
		{
			this.Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;
		}

		private void SetCurrentColor()
		{
			var color = _component.CurrentColor;
			// On the first call _currentColor is still null, so any non-null colour forces a
			// redraw.
			if (!color.Equals(_currentColor))
			{
				Invalidate();
			}
			_currentColor = color;
		}

		protected override void OnDraw(Android.Graphics.Canvas canvas)
		{
			canvas.DrawColor(Color.ParseColor(_component.BackgroundColor));
			var angle = 0f;

			// Orientations other than Right, Down and Left leave the angle at 0.
			if (_component.Orientation == (int)YPValveSectionOrientations.Right)
			{
				angle = 90;
			}
			else if (_component.Orientation == (int)YPValveSectionOrientations.Down)
			{
				angle = 180;
			}
			else if (_component.Orientation == (int)YPValveSectionOrientations.Left)
			{
				angle = 270;
			}

			canvas.Rotate(angle, _width / 2, _height / 2);

			Path path = new Path();
			// Corners are inset by one density unit and by 1/32 of each side, so width 32 at
			// density 2 puts the right edge at 62 pixels. The point order crosses the diagonals,
			// giving two triangles that meet at the centre.
			path.MoveTo(_density, _density);
			path.LineTo((_component.Width - (_component.Width / 32f)) * _density, _density);
			path.LineTo(_density, (_component.Height - (_component.Height / 32f)) * _density);
			path.LineTo((_component.Width - (_component.Width / 32f)) * _density, (_component.Height - (_component.Height / 32f)) * _density);
			path.Close();

			Paint p = new Paint();
			p.StrokeWidth = _density;
			p.SetStyle(Paint.Style.Fill);

			p.Color = Color.ParseColor(_component.CurrentColor);                        
			p.SetStyle(Paint.Style.Fill);
			canvas.DrawPath(path, p);

			// The same paint is reused to draw a one-unit black outline over the fill.
			p.Color = Color.Black;
			p.SetStyle(Paint.Style.Stroke);
			p.StrokeWidth = _density;
			canvas.DrawPath(path, p);
		}

		#endregion


	}
}
