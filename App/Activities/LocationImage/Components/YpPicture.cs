/*
 * Shows a view model's current bitmap in an ImageView. The view is placed at density-scaled
 * coordinates and sized to the bitmap's pixel dimensions times density. Three bindings on the item
 * at its ImageItems index swap the bitmap, change the layout height, or toggle visibility. Bitmap
 * updates are run on the hosting Activity's UI thread. Each time the view's frame changes, a
 * custom image matrix scales the drawable uniformly, centers it horizontally and keeps it
 * top-aligned.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;
using Math = Java.Lang.Math;

namespace App.Activities.LocationImage.Components
{
    public class YpPicture: ImageView, IYpBaseComponent
    {
        private readonly float _density;
        private YPPictureViewModel _component;
        private YPImageViewModel _currentImage;
        private Matrix _matrix = new Matrix();
        private bool _hasFrame;

        public YpPicture (Context context, YPScreenViewModel screenViewModel, ref YPPictureViewModel viewModel, ref List<Binding> bindings) : base(context)
        {
            _component = viewModel;
            _density = context.Resources.DisplayMetrics.Density;

            var bitmap = _component.CurrentImage.Image;
            SetImageBitmap(bitmap);
            SetScaleType(ScaleType.Matrix);

            SetX(_component.Left*_density);
            SetY(_component.Top*_density);

            LayoutParameters = new ViewGroup.LayoutParams((int)(bitmap.Width*_density), (int)(bitmap.Height*_density));
            // The screen's size grows to the largest raw bitmap size seen so far; it stays in
            // unscaled bitmap units.
            screenViewModel.Width = Math.Max (bitmap.Width, screenViewModel.Width);
            screenViewModel.Height = Math.Max (bitmap.Height, screenViewModel.Height);

            SetBindings(screenViewModel, ref viewModel, ref bindings);

        }

        private void SetBindings (YPScreenViewModel screenViewModel, ref YPPictureViewModel viewModel, ref List<Binding> bindings)
        {
            int index = screenViewModel.ImageItems.IndexOf(_component);
            bindings.Add(this.SetBinding (() => ((YPPictureViewModel) screenViewModel.ImageItems[index]).CurrentImage).WhenSourceChanges (SetCurrentImage));
            bindings.Add(this.SetBinding (() => ((YPPictureViewModel) screenViewModel.ImageItems[index]).Height).WhenSourceChanges (SetHeight));
            bindings.Add(this.SetBinding (() => screenViewModel.ImageItems[index].IsVisible).WhenSourceChanges (SetVisibility));
        }

        private void SetHeight() 
        {
            Context.EvaluateContext (() =>
            {
                PostDelayed(() =>
                {
                    var lp = LayoutParameters;
                    // Only the height follows the view model; the width stays the one derived from
                    // the bitmap.
                    lp.Height = (int) (_component.Height*_density);
                    LayoutParameters = lp;
                }, 100);
            });
        }

        private void SetVisibility() 
        {
            Context.EvaluateContext (() =>
            {
                PostDelayed(() => { Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone; }, 100);
            });
        }

        private void SetCurrentImage() 
        {
            var image = _component.CurrentImage;
            // The bitmap is replaced only when the new image is not Equal to the last one applied.
            if (!image.Equals (_currentImage))
            {
                SetImageBitmap (image.Image);
            }

            _currentImage = image;
        }

        public override void SetImageBitmap (Bitmap bitmap)
        {
            (Context as Android.App.Activity).RunOnUiThread (() =>
            {
                base.SetImageBitmap (bitmap);
            });
        }

        protected override bool SetFrame (int l, int t, int r, int b)
        {
            Boolean changed = base.SetFrame (l, t, r, b);
            // The matrix is rebuilt only when the bounds actually changed.
            if (changed)
            {
                _hasFrame = true;
                setupScaleMatrix (r - l, b - t);
            }

            return changed;
        }

        private void setupScaleMatrix (int width, int height)
        {
            if (!_hasFrame) return;

            var drawable = Drawable;
            if (drawable == null) return;

            var matrix = _matrix;

            var drawableWidth = drawable.IntrinsicWidth;
            var drawableHeight = drawable.IntrinsicHeight;

            var scaleX = (float) width/drawableWidth;
            // The larger of the two ratios is used for both axes, so the image always covers at
            // least the full width. For example, with a 200x300 view and a 100x100 drawable, the
            // ratios are 2 and 3, so the scale is 3.
            var scaleY = Math.Max((float) height/drawableHeight, scaleX);

            // This centers the drawable horizontally on x=0, scales it about the origin, and then
            // moves that center to the view's middle. Tracing 100 wide at scale 3 into a 200-wide
            // view gives -50 to 250, trimming 50 px on each side.
            matrix.SetTranslate(-drawableWidth/2f, 0);

            matrix.PostScale(scaleY, scaleY, 0, 0);
            matrix.PostTranslate(width/2f, 0);

            ImageMatrix = matrix;
        }
    }
}
