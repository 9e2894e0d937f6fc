/*
 * Builds a rounded, captioned group frame whose size and position come from a view model scaled by
 * screen density. The constructor stacks three children in this RelativeLayout: a filled rounded
 * panel, an inset panel with a thin gray border, and a caption laid over that border's top edge.
 * It then appends one binding to the caller's list so that visibility follows the model's
 * IsVisible.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Helpers;
using SelreRex.ViewModel;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace App.Activities.LocationImage.Components
{
    public class YpGroupBox : RelativeLayout, IYpBaseComponent
    {
        public YpGroupBox(Context context, YPScreenViewModel screenViewModel, ref SelreRex.ViewModel.YPBaseViewModel viewModel,
            ref List<Binding> bindings) : base(context)
        {
            _component = viewModel;
            // Density converts model units to pixels, and every size and offset below is
            // multiplied by it; Width 200 at density 2 gives a 400-pixel minimum width.
            _density = context.Resources.DisplayMetrics.Density;

            // Setup the group layouts and label
            var groupBox = new LinearLayout(Context);
            var groupBoxBackground = new LinearLayout(Context);
            var groupBoxLabel = new TextView(Context);

            SetMinimumHeight((int) (_component.Height*_density));
            SetMinimumWidth((int) (_component.Width*_density));

            groupBox.SetMinimumHeight((int)(_component.Height * _density));
            groupBox.SetMinimumWidth((int) (_component.Width*_density));

            // The inner panel starts FontSize dp down (see its Y below) and ends 2.5 dp above the
            // frame's bottom; with Height 100, FontSize 12 and density 2 it is 171 px tall,
            // spanning 24 to 195 of a 200-px frame. The 5 dp width cut pairs with its 2.5 dp X
            // offset to leave equal side margins.
            groupBoxBackground.SetMinimumHeight((int) (_component.Height*_density - _component.FontSize*_density - 2.5*_density));
            groupBoxBackground.SetMinimumWidth((int) (_component.Width*_density - 5*_density));

            // Create the drawable for the main group box
            var groupMainDraw = new GradientDrawable();
            groupMainDraw.SetShape(ShapeType.Rectangle);
            groupMainDraw.SetColor(Color.ParseColor(_component.BackgroundColor));
            groupMainDraw.SetCornerRadius(10*_density);
            groupBox.Background = groupMainDraw;

            // Create the drawable for the background group box
            var groupBackgroundDraw = new GradientDrawable();
            groupBackgroundDraw.SetShape(ShapeType.Rectangle);
            groupBackgroundDraw.SetColor(Color.ParseColor(_component.BackgroundColor));
            groupBackgroundDraw.SetStroke((int) (1*_density), Color.DimGray);
            groupBackgroundDraw.SetCornerRadius(10*_density);
            groupBoxBackground.Background = groupBackgroundDraw;

            // Setup the background for the label, then apply label text and properties
            groupBoxLabel.SetBackgroundColor(Color.ParseColor(_component.BackgroundColor));
            groupBoxLabel.SetText(_component.Text, TextView.BufferType.Normal);
            groupBoxLabel.SetTypeface(Typeface.Create(_component.Font, TypefaceStyle.Normal),
                _component.FontWeight ? TypefaceStyle.Bold : TypefaceStyle.Normal);
            groupBoxLabel.SetTextSize(ComplexUnitType.Dip, (float) _component.FontSize);
            groupBoxLabel.SetTextColor(Color.ParseColor(_component.FontColor));

            // Set the positions of each view
            SetX((_component.Left*_density));
            SetY((_component.Top*_density));

            groupBoxBackground.SetX(2.5f*_density);
            // The int cast truncates the offset to whole pixels before it becomes a float again.
            groupBoxBackground.SetY((float)(int) (_component.FontSize*_density));

            // The caption sits over the inner panel's top stroke, and its background matches the
            // fill, so the border looks broken behind the text.
            groupBoxLabel.SetX(10*_density);
            groupBoxLabel.SetY(2.5f*_density);

            // Add the views
            this.AddView(groupBox, 0);
            // Children added later draw on top, so this order keeps the caption above the border.
            this.AddView(groupBoxBackground, 1);
            this.AddView(groupBoxLabel, 2);

            SetBindings(screenViewModel, ref viewModel, ref bindings);
        }

        private void SetBindings(YPScreenViewModel screenViewModel, ref SelreRex.ViewModel.YPBaseViewModel viewModel, ref List<Binding> bindings)
        {
            // The position is looked up once, but the binding expression indexes ImageItems with
            // it on each evaluation, so the component must stay at that index.
            var index = screenViewModel.ImageItems.IndexOf(_component);

            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].IsVisible)
                .WhenSourceChanges(SetVisibility));
        }

        private void SetVisibility()
        {
            // Gone also removes the frame from layout, not just from sight.
            Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        private SelreRex.ViewModel.YPBaseViewModel _component;
        private float _density;
    }
}
