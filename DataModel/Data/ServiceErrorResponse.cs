/*
 * Response to a request carrying one error category; the enum and the property are data-contract
 * members, so both serialize with the message.
 */
using DataModel.Model;
using System.Runtime.Serialization;

namespace DataModel.Data
{
	[DataContract]
    public class ServiceErrorResponse : ServiceUserResponse
    {
        [DataContract]
        public enum ServiceErrorType
        {
            [EnumMember]
            NotImplemented,
            [EnumMember]
            InvalidDomain,
            [EnumMember]
            InvalidGuid,
            [EnumMember]
            InvalidProperty,
            [EnumMember]
            EmptyResult,
            [EnumMember]
            FatalException,
            [EnumMember]
            ErrorInResult,
            [EnumMember]
            NotSupported
        }

        [DataMember]
        public ServiceErrorType ErrorType { get; set; }

        /// <summary>
        /// Leaves ErrorType at its default value, NotImplemented, the enum's first member.
        /// </summary>
        public ServiceErrorResponse():
            base()
        { }
        /// <summary>
        /// Links to the request's ID through the base constructor.
        /// </summary>
        public ServiceErrorResponse(ServiceMessage request, ServiceErrorType type) :
            base(request)
        {
            ErrorType = type;
        }
    }
}
