using System.Threading.Tasks;

namespace DataModel.Data
{
    public interface ICallbackService
    {
        // The service can call the user back to respond and/or send status
        Task<bool> SendResponse(ServiceMessage response);
    }
}
