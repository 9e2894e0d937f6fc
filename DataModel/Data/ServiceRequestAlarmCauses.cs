/*
 * Request with no fields of its own, derived from ServiceGlobalDataRequest.
 */
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceRequestAlarmCauses : ServiceGlobalDataRequest
    {           
    }
}
