/*
 * A radio button sized, styled and positioned from its view model, with the text size scaled down.
 * Buttons are made exclusive by GroupName rather than by a RadioGroup. When one becomes checked,
 * it walks its parent's direct children and unchecks every other YpRadioButton with the same group
 * name. IsChecked is bound two-way to Checked, and visibility follows the item's IsVisible.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using TorvoLia.ViewModel.Component;
using SelreRex.ViewModel;

namespace App.Activities.LocationImage.Components
{
    public class YpRadioButton : RadioButton, IYpBaseComponent
    {
        private YPRadioButtonViewModel _component;
        private float _density;

        public string GroupName { get; private set; }

        public YpRadioButton(Context context, YPScreenViewModel screenViewModel, ref YPRadioButtonViewModel viewModel, ref List<Binding> bindings) : base(context)
        {
            _component = viewModel;
            _density = context.Resources.DisplayMetrics.Density;
            this.SetHeight((int)(_component.Height * _density));
            this.SetWidth((int)(_component.Width * _density));
            GroupName = _component.GroupName;
            this.SetText(_component.Text, BufferType.Normal);
            this.SetTypeface(Typeface.Create(_component.Font, TypefaceStyle.Normal), _component.FontWeight ? TypefaceStyle.Bold : TypefaceStyle.Normal);
            // The font size is scaled to 85 percent, so 20 becomes 17 dp.
            this.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)_component.FontSize*0.85f);
            this.SetTextColor(Color.ParseColor(_component.FontColor));
            this.SetX(_component.Left * _density);
            this.SetY(_component.Top * _density);
            // Unchecking a sibling raises its CheckedChange with IsChecked false, which does
            // nothing, so the loop does not recurse.
            this.CheckedChange += (sender, args) =>
            {
                if (args.IsChecked)
                {
                    var groupName = ((YpRadioButton)sender).GroupName;

                    if (this.Parent != null)
                    {
                        var group = (ViewGroup) this.Parent;
                        for (var i = 0; i < group.ChildCount; i++)
                        {
                            // The exact type must match, so subclasses are skipped. Buttons with
                            // the same group name under a different parent are not affected.
                            if (group.GetChildAt(i).GetType() == typeof(YpRadioButton))
                            {
                                if (((YpRadioButton) group.GetChildAt(i)).GroupName == groupName && group.GetChildAt(i) != sender)
                                {
                                    ((YpRadioButton) group.GetChildAt(i)).Checked = false;
                                }
                            }
                        }
                    }
                }
            };

            SetBindings(screenViewModel, ref viewModel, ref bindings);
        }

        private void SetBindings(YPScreenViewModel screenViewModel, ref YPRadioButtonViewModel viewModel, ref List<Binding> bindings)
        {
            var index = screenViewModel.ImageItems.IndexOf(_component);

            // With two-way binding, a model change sets Checked, and a user tap writes back to
            // IsChecked. Siblings unchecked by the handler push false to their own models through
            // their own bindings.
            bindings.Add(viewModel.SetBinding(() => _component.IsChecked, this, () => this.Checked, BindingMode.TwoWay));
            bindings.Add(viewModel.SetBinding(() => screenViewModel.ImageItems[index].IsVisible).WhenSourceChanges(SetVisibility));
        }

        private void SetVisibility()
        {
            this.Visibility = _component.IsVisible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
