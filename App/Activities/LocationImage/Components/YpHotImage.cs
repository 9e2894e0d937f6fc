/*
 * Places a transparent button over the image at the model's position and runs the model's
 * ClickCommand when it is clicked. Size, text and font are read from the model once, at
 * construction. Only visibility is bound afterward, through the list the caller passes in.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using GalaSoft.MvvmLight.Helpers;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace App.Activities.LocationImage.Components
{
    public class YpHotImage : Button, IYpBaseComponent
    {
        public YpHotImage(Context context, YPScreenViewModel screenViewModel, ref YPHotImageViewModel viewModel,
            ref List<Binding> bindings) : base(context)
        {
            _density = context.Resources.DisplayMetrics.Density;
            _component = viewModel;
            // MvvmLight's SetCommand ties the button's Click event to the command, which can also
            // enable or disable the button.
            this.SetCommand("Click", _component.ClickCommand);

            // Set the background as transparent
            SetBackgroundColor(Color.Transparent);

            // Set the height of the component
            SetHeight((int) (_component.Height*_density));

            // Set the width of the component
            SetWidth((int) (_component.Width*_density));

            // Set the text
            SetText(_component.Text, BufferType.Normal);

            // Set the font typeface
            SetTypeface(Typeface.Create(_component.Font, TypefaceStyle.Normal),
                _component.FontWeight ? TypefaceStyle.Bold : TypefaceStyle.Normal);

            // Set the font size
            SetTextSize(ComplexUnitType.Dip, (float) _component.FontSize);

            // Set the font color
            SetTextColor(Color.ParseColor(_component.FontColor));
            
            // Set the top and left positions
            SetX(_component.Left*_density);
            SetY(_component.Top*_density);

            SetBindings(screenViewModel, ref viewModel, ref bindings);
        }

        private void SetBindings(YPScreenViewModel screenViewModel, ref YPHotImageViewModel viewModel,
            ref List<Binding> bindings)
        {
            // The binding below indexes ImageItems with this position each time, so it depends on
            // the item not moving.
            var index = screenViewModel.ImageItems.IndexOf(_component);

            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].IsVisible)
                .WhenSourceChanges(SetVisibility));
        }

        private void SetVisibility()
        {
            // The change runs on the UI thread after a 100 ms delay, and IsVisible is read only
            // when the delayed action runs, so the latest value applies. If the Context is not an
            // Activity, the change is dropped.
            var activity = Context as Activity;
            if (activity != null)
                activity.RunOnUiThread(() => PostDelayed(() => { Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone; }, 100));
        }
        
        private YPHotImageViewModel _component;
        private float _density;
    }
}
