namespace ObsaVex.ViewModels
{
    /// <summary>
    /// A message for IMessageBroadcastService.SendMessage
    /// </summary>
    public class MessageModel
    {
    }
}
