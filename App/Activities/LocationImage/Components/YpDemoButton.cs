/*
 * Builds a bordered demo button from its view model, with background and font colours, typeface,
 * size and alignment, at an absolute position. Clicks go straight to ClickCommand through the
 * MvvmLight command binding. One binding in the caller's list drives visibility. Each visibility
 * change is applied after a 100 ms delay.
 */
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Helpers;
using JimBobBennett.MvvmLight.AppCompat.Platform;
using System;
using System.Collections.Generic;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace App.Activities.LocationImage.Components
{
	public class YpDemoButton : Button, IYpBaseComponent
	{
		private YPDemoButtonViewModel _component;
		private float _density;

		public YpDemoButton(Context context, YPScreenViewModel screenViewModel, ref YPDemoButtonViewModel viewModel, ref List<Binding> bindings) : base(context)
		{
			_density = context.Resources.DisplayMetrics.Density;
			_component = viewModel;

			SetMinimumHeight(0);
			SetMinimumWidth(0);
			SetPadding(0, 0, 0, 0);

			// The Click event is bound to the model's ClickCommand by MvvmLight, with no delay,
			// unlike the plain button.
			this.SetCommand("Click", _component.ClickCommand);

			GradientDrawable gd = new GradientDrawable();
			gd.SetShape(ShapeType.Rectangle);
			// The border is 2 dp wide; e.g. density 3 gives a 6 px black stroke. BackgroundColor
			// must be a string Color.ParseColor accepts, or it throws.
			gd.SetStroke((int)(_density * 2), Color.Black);
			gd.SetColor(Color.ParseColor(_component.BackgroundColor));
			Background = gd;

			SetHeight((int)(_component.Height * _density));
			SetWidth((int)(_component.Width * _density));
			SetText(_component.Text, TextView.BufferType.Normal);
			SetTypeface(Typeface.Create(_component.Font, TypefaceStyle.Normal), _component.FontWeight ? TypefaceStyle.Bold : TypefaceStyle.Normal);
			SetTextSize(ComplexUnitType.Dip, (float)_component.FontSize);
			SetTextColor(Color.ParseColor(_component.FontColor));
			SetPadding(0, 0, 0, 0);

			// TextAlignment 0, 1 and 2 map to left, center and right; any other value leaves the
			// default gravity.
			if (_component.TextAlignment == 0) SetGravity(GravityFlags.Left);
			else if (_component.TextAlignment == 1) SetGravity(GravityFlags.Center);
			else if (_component.TextAlignment == 2) SetGravity(GravityFlags.Right);

			SetX((int)(_component.Left * _density));
			SetY((int)(_component.Top * _density));

			SetBindings(screenViewModel, ref viewModel, ref bindings);
		}

		private void SetBindings(YPScreenViewModel screenViewModel, ref YPDemoButtonViewModel viewModel, ref List<Binding> bindings)
		{
			var screenViewModelcopy = screenViewModel;
			var index = screenViewModelcopy.ImageItems.IndexOf(_component);
			bindings.Add(viewModel.SetBinding(() => screenViewModelcopy.ImageItems[index].IsVisible)
				.WhenSourceChanges(() => SetVisibility()));
		}

		private void SetVisibility()
		{
			// The new visibility is posted to run 100 ms later on the UI thread; it reads
			// IsVisible at that moment, not at the moment of the change.
			PostDelayed(() =>
			{
				Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;
			}, 100);
		}
	}
}
