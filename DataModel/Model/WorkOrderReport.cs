/*
 * A work-order report with its user and location IDs, status, kind, execution date, comments,
 * location name and city, index and order ID. Parts is held only in memory: it is not a data
 * member, and the constructor leaves it null, so callers must create the list before adding parts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class WorkOrderReport : Base
    {
        [DataMember]
        public Guid User { get; set; }

        [DataMember]
        public Guid Location { get; set; }

        [DataMember]
        public ReportStatusType Status { get; set; }

        [DataMember]
        public ReportType Type { get; set; }

        [DataMember]
        public DateTime ExecutionDate { get; set; }

        [DataMember]
        public string Comments { get; set; }

        [DataMember]
        public string LocationName { get; set; }

        [DataMember]
        public string LocationCity { get; set; }

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public int WorkOrderID { get; set; }

        public List<ReportPart> Parts { get; set; }

        public WorkOrderReport()
            : base()
        {
        }

        /// <summary>
        /// WorkOrderID and Parts are not compared. All other report fields must match, and
        /// ExecutionDate must be equal to the tick.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is WorkOrderReport){
                var a = obj as WorkOrderReport;
                return a.Type.Equals(Type) &&
                    Equals(a.Comments, Comments) &&
                    a.Status.Equals(Status) &&
                    a.ExecutionDate.Equals(ExecutionDate) &&
                    a.User.Equals(this.User)&&
                    a.Location.Equals(this.Location)&&
                    Equals(a.LocationName, LocationName)&&
                    Equals(a.LocationCity, LocationCity)&&
                    a.Index.Equals(Index);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes Index, which Equals also requires to match.
        /// </summary>
        public override int GetHashCode()
        {
            return Index.GetHashCode();
        }

        [DataContract]
        public enum ReportStatusType
        {
            [EnumMember]
            Open,
            [EnumMember]
            Active,
            [EnumMember]
            Suspended,
            [EnumMember]
            Processed,
            [EnumMember]
            Archived
        }

        [DataContract]
        public enum ReportType
        {
            [EnumMember]
            Maintenance,
            [EnumMember]
            Inspection,
            /// <summary>
            /// Standard shares Maintenance's value and has no EnumMember of its own.
            /// </summary>
            Standard = Maintenance
        }
    }
}
