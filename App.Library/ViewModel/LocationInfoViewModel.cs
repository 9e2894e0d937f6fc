/*
 * Presents one Location's name, number, address, device and connection as bindable properties of a
 * section with a fixed header; each property reads straight from Location, and assigning a new
 * Location announces them all.
 */
using DataModel.Model;

namespace App.ViewModel
{
    public class LocationInfoViewModel : BaseSectionViewModel
    {
        public override bool HasHeader { get => true; }

        public override string HeaderText
        {
            get
            {
                return "locaties";
            }
        }

        /// <summary>
        /// Reads Location with no null check, like the properties below, so Location must be set
        /// before anything reads them.
        /// </summary>
        public string LocationName
        {
            get
            {
                return Location.Name;
            }
        }
        public string LocationNumber
        {
            get
            {
                // Interpolation turns the number into its string form.
                return
                    $"{Location.Number}";
            }
        }


        public bool LocationHasAddress
        {
            get
            {
                // An address of only whitespace counts as none.
                return !string.IsNullOrWhiteSpace(Location.Address);
            }
        }

        public string LocationAddress
        {
            get
            {
                return Location.Address;
            }
        }
        public string LocationDevice
        {
            get
            {
                return Location.DeviceName;
            }
        }
        public string LocationConnection
        {
            get
            {
                return Location.ConnectionName;
            }
        }

        private Location _Location;
        public Location Location
        {
            get { return _Location; }
            set
            {
                // Set returns true only when a different Location is assigned; only then are the
                // derived properties announced.
                if (Set(ref _Location, value))
                {
                    RaisePropertyChanged(nameof(LocationName));
                    RaisePropertyChanged(nameof(LocationNumber));
                    RaisePropertyChanged(nameof(LocationHasAddress));
                    RaisePropertyChanged(nameof(LocationAddress));
                    RaisePropertyChanged(nameof(LocationDevice));
                    RaisePropertyChanged(nameof(LocationConnection));
                }
            }
        }

        public LocationInfoViewModel()
        {

            // In the designer the section shows a generated sample location instead of live data.
            if (IsInDesignMode)
            {
                #region Design Data Goes Here
                Location = App.DesignContext.DesignData.GenerateLocation(0);
                #endregion
            }
        }
    }
}
