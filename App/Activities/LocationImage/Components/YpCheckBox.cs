/*
 * Places a check box at an absolute position from its view model, using the model's font, size and
 * colour for the label. Very narrow or square boxes lose their label and are scaled down, which
 * leaves only the check mark. SetBindings adds two bindings to the caller's list: a two-way
 * binding for the checked state and one for visibility.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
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
	public class YpCheckBox : CheckBox, IYpBaseComponent
	{
		private YPCheckBoxViewModel _component;
		private float _density;

		public YpCheckBox(Context context, YPScreenViewModel screenViewModel, ref YPCheckBoxViewModel viewModel, ref List<Binding> bindings) : base(context)
		{
			_component = viewModel;
			_density = context.Resources.DisplayMetrics.Density;

			SetText(_component.Text, TextView.BufferType.Normal);
			// The font family is created in its normal style; FontWeight true then asks for bold
			// when the typeface is applied.
			SetTypeface(Typeface.Create(_component.Font, TypefaceStyle.Normal), _component.FontWeight ? TypefaceStyle.Bold : TypefaceStyle.Normal);
			SetTextSize(ComplexUnitType.Dip, (float)_component.FontSize);
			SetTextColor(Color.ParseColor(_component.FontColor));

			// The box is moved 8 dp up and left of the model's coordinates; e.g. Left 20 at
			// density 2 gives (20 − 8) × 2 = 24 px.
			SetX((_component.Left - 8) * _density);
			SetY((_component.Top - 8) * _density);

			// A square box, or one 21 dp wide or less, keeps only its check mark: the label is
			// cleared in both the model and the view.
			if (_component.Height == _component.Width || _component.Width <= 21)
			{
				_component.Text = null;
				Text = null;
			}

			// viewModel is the same object as _component, so a label cleared above also reaches
			// this test and shrinks the box to 65%.
			if (string.IsNullOrEmpty(viewModel.Text))
				ScaleX = ScaleY = 0.65f;

			SetBindings(screenViewModel, ref viewModel, ref bindings);
		}

		private void SetBindings(YPScreenViewModel screenViewModel, ref YPCheckBoxViewModel viewModel, ref List<Binding> bindings)
		{
			var screenViewModelcopy = screenViewModel;
			var index = screenViewModelcopy.ImageItems.IndexOf(_component);
			// This binding is two-way: the model's IsChecked sets Checked, and taps by the user
			// flow back into IsChecked.
			bindings.Add(viewModel.SetBinding(() => _component.IsChecked, this, () => Checked, BindingMode.TwoWay));
			bindings.Add(viewModel.SetBinding(() => screenViewModelcopy.ImageItems[index].IsVisible)
				.WhenSourceChanges(() => SetVisibility()));
		}

		/// <summary>
		/// Gone removes the box from layout, not just from sight.
		/// </summary>
		private void SetVisibility()
		{
			Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
