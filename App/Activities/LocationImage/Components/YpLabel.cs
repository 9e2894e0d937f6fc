/*
 * Shows a model label whose text may name a string resource. Alignment (Left, Right or Center;
 * other values keep the default gravity), size, font and colours come from the view model, and the
 * font size is scaled to 85 percent. Bindings added to the caller's list keep text, background
 * colour, font colour and visibility in step with the model. Colour updates are skipped when the
 * colour string has not changed.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;

namespace App.Activities.LocationImage.Components
{
    class YpLabel : TextView, IYpBaseComponent
    {
        /// <summary>
        /// This property hides TextView.Text, so only assignments made through a YpLabel reference
        /// use the resource lookup. Spaces become underscores, so "Main Menu" looks up the string
        /// resource "Main_Menu" in the app package; if none is found, the raw value is shown.
        /// </summary>
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                try
                {
                    if (value != null)
                    {
                        // GetIdentifier returns 0 when no resource matches, which leads to the
                        // raw-text fallback below.
                        var resourceId = Resources.GetIdentifier(value.Replace(" ", "_"), "string", Context.PackageName);
                        base.Text = resourceId > 0 ? Resources.GetString(resourceId) : value;
                    }
                    else
                    {
                        base.Text = value;
                    }
                }
                catch (Resources.NotFoundException nfe)
                {
                    // If resource lookup throws, the raw value is shown instead.
                    base.Text = value;
                }
            }
        }

        public YpLabel(Context context, YPScreenViewModel screenViewModel, ref YPLabelViewModel viewModel, ref List<Binding> bindings) : base(context)
        {
            _density = context.Resources.DisplayMetrics.Density;
            _component = viewModel;
            Focusable = false;

            // Set the gravity of the text
            if (_component.TextAlignment == (int) Anchor.Left)
                Gravity = GravityFlags.Left;
            else if (_component.TextAlignment == (int) Anchor.Right)
                Gravity = GravityFlags.Right;
            else if (_component.TextAlignment == (int)Anchor.Center)
                Gravity = GravityFlags.Center;

            // Set the height of the text
            SetHeight((int) (_component.Height*_density));

            // Set the width of the text
            SetWidth((int) (_component.Width*_density));

            // Set the text
            Text = _component.Text;

            // Set the background color
            SetBackgroundColor(Color.ParseColor(_component.BackgroundColor));

            // Set the typeface
            SetTypeface(Typeface.Create(_component.Font, TypefaceStyle.Normal),
                _component.FontWeight ? TypefaceStyle.Bold : TypefaceStyle.Normal);

            // Set the text size
            SetTextSize(ComplexUnitType.Dip, ((float)(_component.FontSize)*.85f));

            // Set the text color
            SetTextColor(Color.ParseColor(_component.FontColor));

            // Set no text padding
            SetPadding(0, 0, 0, 0);

            // Set the top and left positions
            SetX((int) (_component.Left*_density));
            SetY((int) (_component.Top*_density));

            // Initial visibility is applied at once; later changes go through the delayed
            // SetVisibility.
            Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;

            SetBindings(screenViewModel, ref viewModel, ref bindings);
        }

        private void SetBindings(YPScreenViewModel screenViewModel, ref YPLabelViewModel viewModel, ref List<Binding> bindings)
        {
            var index = screenViewModel.ImageItems.IndexOf(_component);

            // This one-way binding writes the model's Text into the hiding Text property above, so
            // updated text also gets the resource lookup.
            bindings.Add(viewModel.SetBinding(() => _component.Text, this, () => Text, BindingMode.OneWay));
            
            // The binding expression reads ImageItems at the position captured above on each
            // evaluation.
            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].BackgroundColor)
                .WhenSourceChanges(SetBackgroundColor));

            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].FontColor)
                .WhenSourceChanges(SetFontColor));

            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].IsVisible)
                .WhenSourceChanges(SetVisibility));
        }

        private void SetFontColor()
        {
            var color = _component.FontColor;
            // The cached string starts as null, so the first callback always applies; repeated
            // values skip parsing and repainting.
            if (!color.Equals(_fontColor))
            {
                SetTextColor(Color.ParseColor(_component.FontColor));
                _fontColor = color;
            }
        }
        private void SetBackgroundColor()
        {
            var color = _component.BackgroundColor;
            // Same caching as for the font colour: only a changed string is parsed and applied.
            if (!color.Equals(_backgroundColor))
            {
                SetBackgroundColor(Color.ParseColor(color));
                _backgroundColor = color;
            }
        }
        private void SetVisibility()
        {
            var activity = Context as Activity;
            // Delayed by 100 ms on the UI thread, reading IsVisible only when the action runs;
            // nothing happens if the Context is not an Activity.
            if (activity != null)
                activity.RunOnUiThread(() => PostDelayed(() => { Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone; }, 100));
        }
        
        private YPLabelViewModel _component;
        private float _density;
        /// <summary>
        /// The last colour strings applied by the binding callbacks; both are null until the first
        /// callback.
        /// </summary>
        private string _backgroundColor;
        private string _fontColor;
    }
}
