/*
 * Builds the Android view of one process screen. For each component of the screen model it picks a
 * Yp* view by the component's Type text and adds it to this frame. It then sizes the frame from
 * the screen's width and height, scaled by the display density. Every component view gets the
 * screen and the shared _Bindings list by reference and records its bindings there, so Detach can
 * release them all before the views are removed. In read-only mode the editable kinds of views are
 * disabled after they are created.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using App.Activities.LocationImage.Components;
using GalaSoft.MvvmLight.Helpers;
using SelreRex.ViewModel;
using TorvoLia.ViewModel.Component;

namespace App.Activities.LocationImage
{
    /// <summary>
    /// A process screen: a Yp* view for each component of the screen, all in this one layout (YpRadioButton scans its
    /// parent), sized from the screen. The views' bindings hold until Detach.
    /// </summary>
    public class YpScreenView : FrameLayout
    {
        /// <summary>
        /// Not readonly because CreateView passes it by ref, which C# allows for a readonly field
        /// only inside a constructor.
        /// </summary>
        private List<Binding> _Bindings = new List<Binding>();

        public YPScreenViewModel Screen { get; private set; }

        public YpScreenView(Activity context, YPScreenViewModel screen, bool readOnly) : base(context)
        {
            Screen = screen;
            var density = context.Resources.DisplayMetrics.Density;

            // ToList takes a copy of the items, and the loop runs over that copy while the views
            // are built.
            foreach (var item in screen.ImageItems.ToList())
            {
                var view = CreateView(context, screen, item);
                // Components with no view are skipped, so the frame may hold fewer views than the
                // screen has items.
                if (view == null)
                    continue;
                // Only EditText, CompoundButton (check boxes, radio buttons, switches) and Spinner
                // views are disabled; views of any other kind keep their enabled state.
                if (readOnly && (view is EditText || view is CompoundButton || view is Spinner))
                    view.Enabled = false;
                AddView(view);
            }

            // An empty or null color leaves the frame's default background; text that
            // Color.ParseColor cannot read makes it throw.
            if (!string.IsNullOrEmpty(screen.BackgroundColor))
                SetBackgroundColor(Color.ParseColor(screen.BackgroundColor));
            // Screen sizes are scaled by the density and truncated: width 320 at density 2.0 gives
            // 640 pixels, and 101 at 1.5 gives 151.5, cut to 151.
            LayoutParameters = new ViewGroup.LayoutParams((int)(screen.Width * density), (int)(screen.Height * density));
        }

        /// <summary>
        /// The view of a component, by its Type; null for the components that show nothing (scripts, ...).
        /// </summary>
        private View CreateView(Activity context, YPScreenViewModel screen, IYPBaseViewModel item)
        {
            // A Type that does not match its view model class makes the cast throw; group boxes
            // and panels are built from the base view model.
            switch (item.Type)
            {
                case "YPLabel":
                    var label = (YPLabelViewModel)item;
                    return new YpLabel(context, screen, ref label, ref _Bindings);
                case "YPTextLabel":
                    var textLabel = (YPTextLabelViewModel)item;
                    return new YpTextLabel(context, screen, ref textLabel, ref _Bindings);
                case "YPLevel":
                    var level = (YPLevelViewModel)item;
                    return new YpLevel(context, screen, ref level, ref _Bindings);
                case "YPValve":
                    var valve = (YPValveViewModel)item;
                    return new YpValve(context, screen, ref valve, ref _Bindings);
                case "YPPump":
                    var pump = (YPPumpViewModel)item;
                    return new YpPump(context, screen, ref pump, ref _Bindings);
                case "YPHeater":
                    var heater = (YPHeaterViewModel)item;
                    return new YpHeater(context, screen, ref heater, ref _Bindings);
                case "YPPicture":
                    var picture = (YPPictureViewModel)item;
                    return new YpPicture(context, screen, ref picture, ref _Bindings);
                case "YPHotImage":
                    var hotImage = (YPHotImageViewModel)item;
                    return new YpHotImage(context, screen, ref hotImage, ref _Bindings);
                case "YPButton":
                    var button = (YPButtonViewModel)item;
                    return new YpButton(context, screen, ref button, ref _Bindings);
                case "YPDemoButton":
                    var demoButton = (YPDemoButtonViewModel)item;
                    return new YpDemoButton(context, screen, ref demoButton, ref _Bindings);
                case "YPEdit":
                    var editBox = (YPEditBoxViewModel)item;
                    return new YpEditBox(context, screen, ref editBox, ref _Bindings);
                case "YPCheckBox":
                    var checkBox = (YPCheckBoxViewModel)item;
                    return new YpCheckBox(context, screen, ref checkBox, ref _Bindings);
                case "YPRadioButton":
                    var radioButton = (YPRadioButtonViewModel)item;
                    return new YpRadioButton(context, screen, ref radioButton, ref _Bindings);
                case "YPComboBox":
                    var comboBox = (YPComboBoxViewModel)item;
                    return new YpComboBox(context, screen, ref comboBox, ref _Bindings);
                case "YPGroupBox":
                    var groupBox = (YPBaseViewModel)item;
                    return new YpGroupBox(context, screen, ref groupBox, ref _Bindings);
                case "YPPanel":
                    var panel = (YPBaseViewModel)item;
                    return new YpPanel(context, screen, ref panel, ref _Bindings);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Releases the bindings and the views.
        /// </summary>
        public void Detach()
        {
            // The bindings are detached before the views are removed, so no binding keeps acting
            // on a removed view.
            foreach (var binding in _Bindings)
                binding.Detach();
            // The list is cleared, so a second Detach finds nothing to release.
            _Bindings.Clear();
            RemoveAllViews();
        }
    }
}
