/*
 * Binds the text views of the location details layout to the properties of LocationInfoViewModel.
 * The address view's visibility follows LocationHasAddress. Info is looked up through the hub each
 * time it is read. The bindings are kept in a list and detached when the view is destroyed, so a
 * later OnCreateView starts again with an empty list.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.ViewModel;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Helpers;

namespace App.Activities
{
    /// <summary>
    /// The details of the station's location.
    /// </summary>
    public class LocationInfoFragment : BaseFragment
    {
        private readonly List<Binding> bindings = new List<Binding>();

        private LocationInfoViewModel Info => ServiceLocator.Current.GetInstance<LocationViewModel>().InfoContext;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_locationinfo, container, false);

            var number = view.FindViewById<TextView>(Resource.Id.txtLocationNumber);
            var name = view.FindViewById<TextView>(Resource.Id.txtLocationName);
            var address = view.FindViewById<TextView>(Resource.Id.txtLocationAddress);
            var device = view.FindViewById<TextView>(Resource.Id.txtLocationDevice);
            var connection = view.FindViewById<TextView>(Resource.Id.txtLocationConnection);

            bindings.Add(this.SetBinding(() => Info.LocationNumber, () => number.Text));
            bindings.Add(this.SetBinding(() => Info.LocationName, () => name.Text));
            bindings.Add(this.SetBinding(() => Info.LocationAddress, () => address.Text));
            // True shows the address and false hides it as Gone, so it takes no room in the
            // layout.
            bindings.Add(this.SetBinding(() => Info.LocationHasAddress, () => address.Visibility).ConvertSourceToTarget(has => has ? ViewStates.Visible : ViewStates.Gone));
            bindings.Add(this.SetBinding(() => Info.LocationDevice, () => device.Text));
            bindings.Add(this.SetBinding(() => Info.LocationConnection, () => connection.Text));

            return view;
        }

        public override void OnDestroyView()
        {
            // Detaching stops the bindings from updating views that are being destroyed.
            bindings.ForEach(binding => binding.Detach());
            bindings.Clear();
            base.OnDestroyView();
        }
    }
}
