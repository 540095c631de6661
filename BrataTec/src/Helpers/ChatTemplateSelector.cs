/*
 * Picks the cell layout for each chat message. Items that are not a Message get no template. A
 * message whose OwnerId matches the signed-in user's id from the Firebase service uses the
 * outgoing cell, and any other message uses the incoming cell.
 */
using BrataTec.Models;
using BrataTec.Cells;
using Xamarin.Forms;

namespace BrataTec.Helpers
{
    public class ChatTemplateSelector : DataTemplateSelector
    {
        DataTemplate incomingDataTemplate;
        DataTemplate outgoingDataTemplate;

        public ChatTemplateSelector()
        {
            incomingDataTemplate = new DataTemplate(typeof(IncomingChatCell));
            outgoingDataTemplate = new DataTemplate(typeof(OutgoingChatCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            IFirebaseServices _firebaseServices = DependencyService.Get<IFirebaseServices>();
            var messageVm = item as Message;
            if (messageVm == null)
                return null;

            return messageVm.OwnerId == _firebaseServices.GetUserId() ? outgoingDataTemplate : incomingDataTemplate;
        }
    }
}
