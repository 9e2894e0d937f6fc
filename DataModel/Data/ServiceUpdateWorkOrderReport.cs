/*
 * Global data request carrying a work order report and its report point changes.
 */
using DataModel.Model;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceUpdateWorkOrderReport : ServiceGlobalDataRequest
    {
        [DataMember]
        public List<ReportPoint> Changes { get; set; }

        [DataMember]
        public WorkOrderReport Report { get; set; }

        /// <summary>
        /// Read from Report, so Report must be set; not a data member.
        /// </summary>
        public Guid WorkOrderID { get { return Report.ID; } }
    }
}
