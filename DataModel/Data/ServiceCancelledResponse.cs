/*
 * Response linked to a request that also records a connection-error flag, false unless given.
 */
namespace DataModel.Data
{
    public class ServiceCancelledResponse : ServiceUserResponse
    {
        public bool ConnectionError { get; set; }

        public ServiceCancelledResponse(ServiceMessage request, bool connectionError = false) :
            base(request)
        {
            ConnectionError = connectionError;
        }
    }
}
