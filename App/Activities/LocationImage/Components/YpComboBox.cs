/*
 * Shows the model's text references as a spinner at an absolute position, sized from the model's
 * dp values. Selection moves both ways. A user pick writes the chosen reference into
 * CurrentReference. A binding watches CurrentReference and moves the spinner when the model
 * changes it. The nested adapter renders the closed spinner in the model's font size.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using DataModel.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Helpers;
using System.Collections.Generic;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;

namespace App.Activities.LocationImage.Components
{
	public class YpComboBox : Spinner, IYpBaseComponent
	{
		private YPComboBoxViewModel _component;
		private float _density;
		/// <summary>
		/// This holds the last reference SetReference handled, so the spinner is only reselected
		/// when the model's value really changes.
		/// </summary>
		private YPReference _currentReference;

		public YpComboBox(Context context, YPScreenViewModel screenViewModel, ref YPComboBoxViewModel viewModel, ref List<Binding> bindings) : base(context)
		{
			_component = viewModel;
			_density = context.Resources.DisplayMetrics.Density;

			SetMinimumHeight((int)(_component.Height * _density));
			SetMinimumWidth((int)(_component.Width * _density));

			// Every entry of References must be a YPTextReference, or the cast throws during
			// construction.
			var references = new List<YPTextReference>();
			foreach (var reference in _component.References)
			{
				references.Add((YPTextReference)reference);
			}

			ArrayAdapter adapter = new SpinnerArrayAdapter(context, Android.Resource.Layout.SimpleSpinnerItem, references, _component);
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			Adapter = adapter;

			SetX(_component.Left * _density);
			SetY(_component.Top * _density);

			// SelectedItemPosition indexes References directly, which relies on the adapter list
			// keeping the same order as References.
			ItemSelected += (sender, args) => _component.CurrentReference = _component.References[SelectedItemPosition];

			SetBindings(screenViewModel, ref viewModel, ref bindings);
		}

		private void SetBindings(YPScreenViewModel screenViewModel, ref YPComboBoxViewModel viewModel, ref List<Binding> bindings)
		{
			var screenViewModelcopy = screenViewModel;
			var index = screenViewModelcopy.ImageItems.IndexOf(_component);
			// The item is cast back to YPComboBoxViewModel through ImageItems at the captured
			// index so that CurrentReference can be observed.
			bindings.Add(viewModel.SetBinding(() => ((YPComboBoxViewModel)screenViewModelcopy.ImageItems[index]).CurrentReference)
				.WhenSourceChanges(() => SetReference()));
		}

		private void SetReference()
		{
			var newReference = _component.CurrentReference;
			// After a user pick, the new reference differs from the last one handled, so
			// SetSelection targets the position that is already selected. The spinner does not
			// report that position as a new selection.
			if (!newReference.Equals(_currentReference))
				SetSelection(_component.References.IndexOf(newReference));
			_currentReference = newReference;
		}

		/// <summary>
		/// Only GetView is overridden, so only the closed spinner uses the model's font size;
		/// drop-down rows keep the layout's default size.
		/// </summary>
		private class SpinnerArrayAdapter : ArrayAdapter
		{
			private IYPBaseViewModel component;

			public SpinnerArrayAdapter(Context context, int resource, List<YPTextReference> items, IYPBaseViewModel component) : base(context, resource, items)
			{
				this.component = component;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// The base view is cast to TextView, which holds for the SimpleSpinnerItem layout
				// passed in.
				var view = (TextView)base.GetView(position, convertView, parent);
				view.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)component.FontSize);
				return view;
			}
		}
	}
}
