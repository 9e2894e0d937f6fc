/*
 * Response carrying one status code for a request; besides error codes the enum holds a success
 * value, Data, listed first.
 */
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class YPImageErrorResponseMessage : ServiceUserResponse
    {
        [DataContract]
        public enum YPImageStatusType
        {
            /// <summary>
            /// Data is 0, so an unset ImageError means Data; each following member counts up by
            /// one, e.g. Error is 1.
            /// </summary>
            [EnumMember]
            Data = 0, 
            [EnumMember]
            Error,
            [EnumMember]
			ErrorNoConnection,
            [EnumMember]
            UnableToLogin,
            [EnumMember]
            ErrorConnectionData,
            [EnumMember]
            NoResponse,
            [EnumMember]
            ErrorTimeout,
            [EnumMember]
            ImageFileNotAvailable,
            [EnumMember]
            ScreenNotAvailable,
            [EnumMember]
            EmptyScreen,
			[EnumMember]
			UnknownLocation,
            [EnumMember]
			UnableToReset,
            [EnumMember]
            UnableToStartTask,
            [EnumMember]
            RequestCanceled,
            [EnumMember]
            UnableToCancel,
            [EnumMember]
            DeviceNotSupported,
            [EnumMember]
            InfluxdbServiceError,
            [EnumMember]
            HttpServiceError,
            /// <summary>
            /// These aliases share the numeric values of named members and add no new codes;
            /// converting such a value to text returns one of the names for that value.
            /// </summary>
            Ok = Data,
            VERBINDFOUT = UnableToLogin,
            VERBINDFOUTCONNECTION = ErrorNoConnection
        }

        [DataMember]
        public YPImageStatusType ImageError { get; set; }

        public YPImageErrorResponseMessage(): 
            base()            
        { }
        public YPImageErrorResponseMessage(ServiceMessage request, YPImageStatusType error) :
            base(request)
        {
            ImageError = error;
        }
    }
}
