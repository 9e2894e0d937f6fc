/*
 * Empty abstract base shared by the update messages.
 */
using System.Runtime.Serialization;
using DataModel.Model;

namespace DataModel.Data
{
    [DataContract]
    public abstract class ServiceUserUpdate : ServiceMessage
    { }
}
