/*
 * Builds a rounded, solid-colored rectangle view whose color, minimum size and position come from
 * a view model, with sizes and coordinates converted from view-model units to pixels by
 * multiplying by the display density. The constructor styles and places the view, then adds a
 * binding to the caller's list. The binding watches IsVisible on the item at this component's
 * position in the screen's ImageItems and shows or hides the view after a 100 ms delay.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using SelreRex.ViewModel;
using Math = Java.Lang.Math;

namespace App.Activities.LocationImage.Components
{
    public class YpPanel : LinearLayout, IYpBaseComponent
    {
        private YPBaseViewModel _component;
        private readonly float _density;

        public YpPanel (Context context, YPScreenViewModel screenViewModel, ref YPBaseViewModel viewModel, ref List<Binding> bindings) : base(context)
        {
            _component = viewModel;
            _density = context.Resources.DisplayMetrics.Density;

            var shape = new GradientDrawable();
            shape.SetShape(ShapeType.Rectangle);
            shape.SetColor(Color.ParseColor(_component.BackgroundColor));
            // A 10-unit corner radius in pixels, e.g. 20 px at density 2.
            shape.SetCornerRadius(10*_density); 
            Background = shape;

            SetMinimumHeight((int) (_component.Height*_density));
            SetMinimumWidth((int) (_component.Width*_density));

            SetX(_component.Left*_density);
            SetY(_component.Top*_density);

            SetBindings(screenViewModel, ref viewModel, ref bindings);
        }

        private void SetBindings (YPScreenViewModel screenViewModel, ref YPBaseViewModel viewModel, ref List<Binding> bindings)
        {
            // The position is looked up once here; the binding then reads whichever item occupies
            // that index.
            int index = screenViewModel.ImageItems.IndexOf(_component);
            bindings.Add(this.SetBinding (() => screenViewModel.ImageItems[index].IsVisible).WhenSourceChanges (SetVisibility));
        }

        private void SetVisibility() 
        {
            Context.EvaluateContext (() =>
            {
                // Gone rather than Invisible, so a hidden panel takes no layout space.
                PostDelayed(() => { Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone; }, 100);
            });
        }
    }
}
