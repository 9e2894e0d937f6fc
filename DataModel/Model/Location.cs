/*
 * A monitored location with its number, address, coordinates, and attached device and connection
 * names, compared by value and hashed by number. GetMaxMessageLength looks up a per-device limit
 * from the exact device name text.
 */
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class Location : Base
    {
        [DataMember]
        public int Number { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string ConnectionName { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public string File { get; set; }

        [DataMember]
        public bool YPImageAvailable { get; set; }

        /// <summary>
        /// Not a data member, so the data contract serializer neither writes nor reads it. Equals
        /// also leaves it out.
        /// </summary>
        public string AccesCode { get; set; }

        public Location()
            : base()
        {
        }

        /// <summary>
        /// Compares number, name, address, coordinates, file, and the device and connection names.
        /// YPImageAvailable and AccesCode are ignored, and non-Location arguments fall back to the
        /// base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Location)
            {
                var a = obj as Location;
                return a.Number.Equals(Number) &&
                    Equals(a.Name, Name) &&
                    Equals(a.Address, Address) &&
                    a.Latitude.Equals(Latitude) &&
                    a.Longitude.Equals(Longitude) &&
                    Equals(a.File, File) &&
                    Equals(a.DeviceName, DeviceName) &&
                    Equals(a.ConnectionName, ConnectionName);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes only Number, which Equals also requires to match, so locations that compare equal
        /// get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Number.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns the limit tied to DeviceName by exact, case-sensitive match, so "TMX V47" gives
        /// 20. A name not listed, a spelling variant or null gives 1.
        /// </summary>
        public int GetMaxMessageLength()
        {
            switch (DeviceName)
            {
                case "CARS-unit 1":
                case "CARS-unit 2":
                case "CARS-unit 2 met GSM modem":
                case "CARS-unit 3":
                case "Landy-Line":
                case "Landy-Line + (9600 baud)":
                case "Landy-Net":
                case "Connect LON-gateway":
                case "Hitachi EH150 PLC":
                case "VMB pompcontroller":
                case "Philips Starsense":
                case "UDSO datalogger":
                    return 10;
                case "CARS-unit 4":
                case "CARS-unit 5":
                case "CARS-unit 5 + CARS Builder logging":
                case "CARS-unit 5 Extended":
                    return 25;
                case "MACS Extended":
                case "TMX V3x":
                case "TMX V47":
                case "TMX V50":
                    return 20;
                case "ITT Flygt FMC":
                case "ITT Flygt FGC":
                case "ITT Flygt MPC":
                case "ITT Flygt APP/APX":
                case "ITT Flygt APP 521":
                case "CARS-unit 3 + ITT Flygt FMC":
                case "CARS-unit 3 + ITT Flygt FGC":
                case "CARS-unit 3 + ITT Flygt APP/APX":
                case "CARS-unit 3 + ITT Flygt APP 521":
                    return 120;
                default:
                    return 1;
            }
        }
    }
}
