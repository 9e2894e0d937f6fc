/*
 * Places a single-line text box from its view model, with a rounded grey border, fonts and
 * colours, at an absolute position. Each keystroke copies the text into EditText. The editor
 * action commits it: CheckValue runs, FinishedText is updated and the keyboard is hidden. A
 * two-way binding between EditText and FinishedText lets the model push text back into the box. A
 * second binding drives visibility.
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
using Android.Graphics;
using Android.Views.InputMethods;
using Android.Text;

namespace App.Activities.LocationImage.Components
{
	public class YpEditBox : EditText, IYpBaseComponent
	{
		private string _finishedText;
		private YPEditBoxViewModel _component;
		private float _density;

		/// <summary>
		/// FinishedText is the property the two-way binding targets. Its setter writes Text only
		/// when the value differs, so pushing the same text back does not reset the field.
		/// </summary>
		public string FinishedText
		{
			get { return _finishedText; }
			set
			{
				if (_finishedText != value)
				{
					_finishedText = value;
					if (Text != value)
					{
						Text = value;
					}
				}
			}
		}

		public YpEditBox(Context context, YPScreenViewModel screenViewModel, ref YPEditBoxViewModel viewModel, ref List<Binding> bindings) : base(context)
		{
			_component = viewModel;
			_density = context.Resources.DisplayMetrics.Density;

			// Bindings are created before the view is styled, so the binding's first push of
			// EditText into FinishedText can already set Text before the explicit assignment
			// below.
			SetBindings(screenViewModel, ref viewModel, ref bindings);

			// Padding is 2 dp on every side; e.g. density 2 gives 4 px.
			var padding = (int)(2 * _density);
			SetPadding(padding, padding, padding, padding);
			SetMinimumHeight(0);
			SetMinimumWidth(0);

			SetHorizontallyScrolling(true);
			// In single-line mode, Enter raises EditorAction instead of inserting a line break, so
			// the commit handler below is reached.
			SetSingleLine(true);
			Text = _component.EditText;

			GradientDrawable gd = new GradientDrawable();
			gd.SetShape(ShapeType.Rectangle);
			// The stroke is one dp and the corner radius three dp, both truncated; e.g. density
			// 1.5 gives a 1 px stroke and a 4 px radius.
			gd.SetStroke((int)_density, Color.DarkGray);
			gd.SetCornerRadius((int)(3 * _density));
			gd.SetColor(Color.ParseColor(_component.BackgroundColor));
			Background = gd;

			SetHeight((int)(_component.Height * _density));
			SetWidth((int)(_component.Width * _density));
			SetTypeface(Typeface.Create(_component.Font, TypefaceStyle.Normal), _component.FontWeight ? TypefaceStyle.Bold : TypefaceStyle.Normal);
			// The text is drawn at 85% of the model size; e.g. FontSize 20 gives 17 dip.
			SetTextSize(ComplexUnitType.Dip, (float)_component.FontSize * 0.85f);
			SetTextColor(Color.ParseColor(_component.FontColor));

			SetX(_component.Left * _density);
			SetY(_component.Top * _density);

			EditorAction += (sender, args) =>
			{
				// EditText is updated before CheckValue so that the check sees the latest text.
				_component.EditText = Text;
				_component.CheckValue();
				FinishedText = Text;
				var service = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
				// The keyboard is closed through the system input service, using this view's
				// window token.
				service.HideSoftInputFromWindow(WindowToken, HideSoftInputFlags.NotAlways);
			};
			// Each keystroke is written to EditText without calling CheckValue; validation runs
			// only on the editor action.
			TextChanged += (sender, args) =>
			{
				_component.EditText = Text;
			};
			// Visibility is also set once here from the model, apart from the visibility binding.
			Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;
		}

		private void SetBindings(YPScreenViewModel screenViewModel, ref YPEditBoxViewModel viewModel, ref List<Binding> bindings)
		{
			var screenViewModelcopy = screenViewModel;
			var index = screenViewModelcopy.ImageItems.IndexOf(_component);
			bindings.Add(viewModel.SetBinding(() => _component.EditText, this, () => FinishedText, BindingMode.TwoWay));
			bindings.Add(viewModel.SetBinding(() => screenViewModelcopy.ImageItems[index].IsVisible)
				.WhenSourceChanges(() => SetVisibility()));
		}

		private void SetVisibility()
		{
			Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
