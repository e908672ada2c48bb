/*
 * SendMessage returns an OK ServiceResponse with the message "Success" for any input, without
 * reading the MessageModel or awaiting anything.
 */
using ObsaVex.IService;
using ObsaVex.ViewModels;
using System.Net;

namespace ObsaVex.Services
{
    public class MessageBroadcastService : IMessageBroadcastService
    {

        public async Task<ServiceResponse<ViewModel>> SendMessage<ViewModel>(MessageModel model)
        {
            return new ServiceResponse<ViewModel>(HttpStatusCode.OK, "Success");
        }
    }
}
