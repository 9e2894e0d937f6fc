/*
 * A station identified by number, name, address and coordinates, where two stations compare equal
 * only when all five values match.
 */
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class Station : Base
    {
        [DataMember]
        public int Number { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        public Station()
            : base()
        {
        }

        /// <summary>
        /// Both coordinates must match exactly as doubles, so a value that differs only by rounding
        /// counts as a different station. Non-Station arguments fall back to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Station)
            {
                var a = obj as Station;
                return a.Number.Equals(Number) &&
                    Equals(a.Name, Name) &&
                    Equals(a.Address, Address) &&
                    a.Latitude.Equals(Latitude) &&
                    a.Longitude.Equals(Longitude);
            }
            return base.Equals(obj);
        }
    }
}
