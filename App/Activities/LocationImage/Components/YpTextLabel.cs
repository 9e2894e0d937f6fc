/*
 * Builds a text label whose size, colors, font, alignment and position come from its view model.
 * The Text setter treats the value as a possible Android string resource name and shows the
 * localized string when one exists. After the initial setup, bindings keep the text, background
 * color, font color and visibility in step with the screen's item list. The color handlers skip
 * reapplying a value equal to the last one applied, and visibility changes are posted on the UI
 * thread after a short delay.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;

namespace App.Activities.LocationImage.Components
{
    public class YpTextLabel : TextView, IYpBaseComponent
    {
        private YPTextLabelViewModel _component;
        private float _density;
        private string _backgroundColor;
        private string _fontColor;

        /// <summary>
        /// This hides the base Text, so only assignments through this type do the lookup; the
        /// binding below targets it. For example, "Pump On" looks up the resource "Pump_On" and
        /// falls back to "Pump On" when the id is 0 or the resource lookup throws.
        /// </summary>
        public new string Text
        {
            get { return base.Text; }
            set
            {
                try
                {
                    if (value != null)
                    {
                        var id = Resources.GetIdentifier(value.Replace(" ", "_"), "string", Context.PackageName);
                        base.Text = id > 0 ? Resources.GetString(id) : value;
                    }
                    else
                    {
                        base.Text = null;
                    }
                }
                catch (Resources.NotFoundException)
                {
                    base.Text = value;
                }
            }
        }

        public YpTextLabel(Context context, YPScreenViewModel screenViewModel, ref YPTextLabelViewModel viewModel, ref List<Binding> bindings) : base(context)
        {
            _component = viewModel;
            _density = context.Resources.DisplayMetrics.Density;
            SetHeight((int)(_component.Height * _density));
            SetWidth((int)(_component.Width * _density));
            Text = _component.Text;

            SetBackgroundColor(Color.ParseColor(_component.BackgroundColor));

            SetTypeface(Typeface.Create(_component.Font, TypefaceStyle.Normal), _component.FontWeight ? TypefaceStyle.Bold : TypefaceStyle.Normal);
            SetTextSize(Android.Util.ComplexUnitType.Dip, (float)_component.FontSize);
            SetTextColor(Color.ParseColor(_component.FontColor));
            // Alignment values other than Left, Right or Center leave the default Gravity.
            switch (_component.TextAlignment)
            {
                case (int)Anchor.Left:
                    Gravity = GravityFlags.Left;
                    break;
                case (int)Anchor.Right:
                    Gravity = GravityFlags.Right;
                    break;
                case (int)Anchor.Center:
                    Gravity = GravityFlags.Center;
                    break;
            }

            this.SetX(_component.Left*_density);
            this.SetY(_component.Top*_density);

            // Initial visibility is applied directly, and later changes arrive through
            // SetVisibility.
            Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;

            SetBindings(screenViewModel, ref viewModel, ref bindings);
        }

        private void SetBindings(YPScreenViewModel screenViewModel, ref YPTextLabelViewModel viewModel, ref List<Binding> bindings)
        {
            var index = screenViewModel.ImageItems.IndexOf(_component);

            // The binding is one-way into the Text property above, so updates also go through the
            // resource lookup.
            bindings.Add(viewModel.SetBinding(() => _component.Text, this, () => Text, BindingMode.OneWay));
            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].BackgroundColor).WhenSourceChanges(SetBackgroundColor));
            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].FontColor).WhenSourceChanges(SetFontColor));
            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].IsVisible).WhenSourceChanges(SetVisibility));
        }

        /// <summary>
        /// This runs only when Context is an Activity; otherwise nothing happens. IsVisible is read
        /// when the 100 ms post runs, not when the change fires.
        /// </summary>
        public void SetVisibility()
        {
            (Context as Activity)?.RunOnUiThread(() =>
            {
                PostDelayed(() => { Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone; }, 100);
            });

        }

        /// <summary>
        /// _fontColor starts null, so the first change is always applied. Later identical strings
        /// skip parsing and resetting the color.
        /// </summary>
        private void SetFontColor()
        {
            var fontColor = _component.FontColor;
            if (!fontColor.Equals(_fontColor))
            {
                SetTextColor(Color.ParseColor(_component.FontColor));
                _fontColor = fontColor;
            }
        }

        /// <summary>
        /// This has no parameters, so the call with a Color below resolves to the inherited View
        /// overload, not to itself.
        /// </summary>
        private void SetBackgroundColor()
        {
            var backgroundColor = _component.BackgroundColor;
            if (!backgroundColor.Equals(_backgroundColor))
            {
                SetBackgroundColor(Color.ParseColor(backgroundColor));
                _backgroundColor = backgroundColor;
            }
        }

        private void SetVisibilityDelayed()
        {
            PostDelayed(() => { Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone; }, 100);
        }
    }
}
