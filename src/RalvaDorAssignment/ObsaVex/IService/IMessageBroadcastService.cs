/*
 * Declares a contract for sending a message model and returning a typed service response.
 */
using ObsaVex.ViewModels;

namespace ObsaVex.IService
{
    public interface IMessageBroadcastService
    {
        Task<ServiceResponse<ViewModel>> SendMessage<ViewModel>(MessageModel model);
    }
}
