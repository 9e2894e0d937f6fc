/*
 * A named, indexed section of a report that holds its measurement points. The constructor starts
 * Points as an empty list, so callers can add to it at once.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class ReportPart : Base
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public int PartID { get; set; }

        [DataMember]
        public List<ReportPoint> Points { get; set; }

        public ReportPart()
            : base()
        {
            Points = new List<ReportPoint>();
        }
    }
}
