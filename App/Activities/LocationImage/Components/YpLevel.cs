/*
 * Builds an Android view that shows a colored bar inside a rectangle whose size, position and
 * colors come from a level view model, with an optional image drawn on top. The constructor
 * converts every model size into pixels using the display density. It anchors the inner bar to one
 * edge chosen by the orientation value, then registers bindings so that later view-model changes
 * reach the view. Each change handler compares the new value with a cached copy and, only when
 * they differ, posts the update to the UI thread after a 100 ms delay.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;
using Color = Android.Graphics.Color;

namespace App.Activities.LocationImage.Components
{
    public class YpLevel : RelativeLayout, IYpBaseComponent
    {
        /// <summary>
        /// The view model read by every handler; SetBindings finds this same object in the screen's
        /// item list.
        /// </summary>
        private YPLevelViewModel _component;

        private float _density;
        private LinearLayout levelLayout;
        /// <summary>
        /// Last applied bar thickness in pixels; it starts at zero, so the first nonzero level
        /// always schedules an update.
        /// </summary>
        private int _height;
        /// <summary>
        /// Both cached colors start null, so the first binding callback with a color always
        /// schedules a repaint.
        /// </summary>
        private string _backgroundColor;
        private string _componentColor;
        /// <summary>
        /// Starts true to match a newly created view, so an initial visible state schedules
        /// nothing.
        /// </summary>
        private bool _isVisible = true;

        public YpLevel(Context context, YPScreenViewModel screenViewModel, ref YPLevelViewModel viewModel, ref List<Binding> bindings) : base(context)
        {
            _component = viewModel;
            // Model sizes are multiplied by this factor; for example, width 100 at density 2
            // becomes 200 px.
            _density = context.Resources.DisplayMetrics.Density;

            ImageView image = new ImageView(context);
            levelLayout = new LinearLayout(context);

            SetBackgroundColor(Color.ParseColor(_component.BackgroundColor));
            LayoutParameters = new RelativeLayout.LayoutParams((int)(_component.Width * _density), (int)(_component.Height * _density));

            if (_component.CurrentImage != null)
            {
                // Copy yields a mutable ARGB_8888 bitmap, so pixels can be rewritten without
                // touching the source image.
                var mutBitmap = _component.CurrentImage.Image.Copy(Bitmap.Config.Argb8888, true);
                mutBitmap.HasAlpha = true;

                for (int i = 0; i < mutBitmap.Width; i++)
                {
                    for (int k = 0; k < mutBitmap.Height; k++)
                    {
                        // Only exact opaque white becomes transparent, letting the background
                        // color show through; near-white pixels stay as they are.
                        if (mutBitmap.GetPixel(i, k) == (int)Color.White)
                        {
                            mutBitmap.SetPixel(i, k, Color.Transparent);
                        }
                    }
                }

                // Pre-scales by density with no filtering; for example, 50x20 at density 3 becomes
                // 150x60.
                image.SetImageBitmap(Bitmap.CreateScaledBitmap(mutBitmap, (int)(mutBitmap.Width * _density), (int)(mutBitmap.Height * _density), false));

                // With Matrix scale type the bitmap is drawn at its own size from the top-left, so
                // the pre-scaling above sets its size on screen.
                image.SetScaleType(ImageView.ScaleType.Matrix);
                image.LayoutParameters = new RelativeLayout.LayoutParams((int)(_component.Width * _density), (int)(_component.Height * _density));
            }

            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams((int)(_component.Width * _density), (int)(_component.LevelHeight * _density));
            // 1 anchors the bar to the top, 2 to the right and 3 to the left, while 0 or any other
            // value anchors it to the bottom. For 2 and 3, LevelHeight becomes the width, so the
            // bar grows sideways.
            switch (_component.Orientation)
            {
                case 1:
                    lp.Width = (int)(_component.Width * _density);
                    lp.Height = (int)(_component.LevelHeight * _density);
                    lp.AddRule(LayoutRules.AlignParentTop);
                    break;

                case 2:
                    lp.Width = (int)(_component.LevelHeight * _density);
                    lp.Height = (int)(_component.Height * _density);
                    lp.AddRule(LayoutRules.AlignParentRight);
                    break;

                case 3:
                    lp.Width = (int)(_component.LevelHeight * _density);
                    lp.Height = (int)(_component.Height * _density);
                    lp.AddRule(LayoutRules.AlignParentLeft);
                    break;

                case 0:
                default:
                    lp.Width = (int)(_component.Width * _density);
                    lp.Height = (int)(_component.LevelHeight * _density);
                    lp.AddRule(LayoutRules.AlignParentBottom);
                    break;
            }
            levelLayout.LayoutParameters = lp;

            SetX(_component.Left * _density);
            SetY(_component.Top * _density);

            // The bar is added before the image, so the image is drawn over it.
            AddView(levelLayout);
            AddView(image);
            SetBindings(screenViewModel, ref viewModel, ref bindings);

        }

        private void SetBindings(YPScreenViewModel screenViewModel, ref YPLevelViewModel viewModel, ref List<Binding> bindings)
        {
            // The index is captured once, and each binding expression reads the item at that
            // position.
            var index = screenViewModel.ImageItems.IndexOf(_component);

            // The cast exposes level-only members; IsVisible below is read without it.
            bindings.Add(viewModel.SetBinding(() => ((YPLevelViewModel)screenViewModel.ImageItems[index]).LevelHeight).WhenSourceChanges(SetLevelHeight));
            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].IsVisible).WhenSourceChanges(SetVisibility));
            bindings.Add(viewModel.SetBinding(() => ((YPLevelViewModel)screenViewModel.ImageItems[index]).ComponentColor).WhenSourceChanges(SetComponentColor));
            bindings.Add(viewModel.SetBinding(() => ((YPLevelViewModel)screenViewModel.ImageItems[index]).BackgroundColor).WhenSourceChanges(SetBackgroundColor));
        }

        public void SetVisibility()
        {
            var isVisible = _component.IsVisible;

            if (isVisible != _isVisible)
            {
                (Context as Activity)?.RunOnUiThread(() =>
                {
                    PostDelayed(() =>
                    {
                        // Gone also removes the view from layout, not just from sight.
                        this.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
                    }, 100);
                });

                _isVisible = isVisible;
            }
        }

        private void SetBackgroundColor()
        {
            var backgroundColor = _component.BackgroundColor;

            if (!backgroundColor.Equals(_backgroundColor))
            {
                (Context as Activity)?.RunOnUiThread(() =>
                {
                    PostDelayed(() =>
                    {
                        // Re-reads the model when the post runs, so if several changes arrive
                        // within the delay, the latest color wins.
                        SetBackgroundColor(Color.ParseColor(_component.BackgroundColor));
                    }, 100);
                });
            }

            _backgroundColor = backgroundColor;
        }

        private void SetComponentColor()
        {
            var componentColor = _component.ComponentColor;

            if (!componentColor.Equals(_componentColor))
            {
                (Context as Activity)?.RunOnUiThread(() =>
                {
                    PostDelayed(() =>
                    {
                        levelLayout.SetBackgroundColor(Color.ParseColor(_component.ComponentColor));
                    }, 100);
                });
            }

            _componentColor = componentColor;
        }

        public void SetLevelHeight()
        {
            var height = (int)(_component.LevelHeight * _density);
            // Orientations 2 and 3 are the side-anchored ones, so their bar thickness is a width.
            var horizontal = _component.Orientation == 2 || _component.Orientation == 3;

            if (height != _height)
            {
                (Context as Activity)?.RunOnUiThread(() =>
                {
                    PostDelayed(() =>
                    {
                        // The existing params are changed and then reassigned, which makes the
                        // layout re-measure the bar.
                        ViewGroup.LayoutParams lp = levelLayout.LayoutParameters;
                        if (horizontal)
                        {
                            lp.Width = height;
                        }
                        else
                        {
                            lp.Height = height;
                        }
                        levelLayout.LayoutParameters = lp;
                        // The bar color is reapplied on every height change.
                        levelLayout.SetBackgroundColor(Color.ParseColor(_component.ComponentColor));
                        // The cache is set only when the posted action runs, so calls arriving
                        // within the 100 ms window still compare against the old height.
                        _height = height;
                    }, 100);
                });
            }
        }
    }
}
