/*
 * Places a plain Android button at an absolute position taken from its view model, turning the
 * model's dp sizes into pixels with the screen density. The constructor lays the button out, and
 * taps run the model's ClickCommand. SetBindings then adds to the caller's list two bindings that
 * keep visibility and the enabled state in step with the model.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DataModel.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Messaging;
using JimBobBennett.MvvmLight.AppCompat.Platform;
using System;
using System.Collections.Generic;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;

namespace App.Activities.LocationImage.Components
{
	public class YpButton : Button, IYpBaseComponent
	{
		private YPButtonViewModel _component;
		private float _density;

		public YpButton(Context context, YPScreenViewModel screenViewModel, ref YPButtonViewModel viewModel, ref List<Binding> bindings) : base(context)
		{
			_component = viewModel;
			_density = context.Resources.DisplayMetrics.Density;

			// Minimum sizes and padding are zeroed so that the platform's default button minimums
			// cannot enlarge the exact Height and Width set below.
			SetMinimumHeight(0);
			SetMinimumWidth(0);
			SetPadding(0, 0, 0, 0);

			// Model sizes are in dp; e.g. Height 40 at density 2.625 gives 105 px, and the int
			// cast drops any fraction.
			SetHeight((int)(_component.Height * _density));
			SetWidth((int)(_component.Width * _density));
			SetText(_component.Text, TextView.BufferType.Normal);
			SetTextSize(ComplexUnitType.Dip, (float)_component.FontSize);

			SetX((int)(_component.Left * _density));
			SetY((int)(_component.Top * _density));

			// The command runs with a null parameter 100 ms after the tap, posted to the UI thread
			// instead of running inside the click handler.
			Click += (sender, e) => PostDelayed(new Java.Lang.Runnable(() => { _component.ClickCommand.Execute(null); }), 100);

			SetBindings(screenViewModel, ref viewModel, ref bindings);
		}

		private void SetBindings(YPScreenViewModel screenViewModel, ref YPButtonViewModel viewModel, ref List<Binding> bindings)
		{
			var screenViewModelcopy = screenViewModel;
			// The index is read once, at construction; the visibility binding then reads the item
			// through ImageItems at that position.
			var index = screenViewModelcopy.ImageItems.IndexOf(_component);
			bindings.Add(viewModel.SetBinding(() => screenViewModelcopy.ImageItems[index].IsVisible)
				.WhenSourceChanges(() => SetVisibility()));
			// This binding is one-way: the model's IsEnabled sets Enabled, and the view never
			// writes back.
			bindings.Add(viewModel.SetBinding(() => _component.IsEnabled, this, () => Enabled, BindingMode.OneWay));
		}

		/// <summary>
		/// Gone, rather than Invisible, also removes the button from layout and touch handling.
		/// </summary>
		public void SetVisibility()
		{
			Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
