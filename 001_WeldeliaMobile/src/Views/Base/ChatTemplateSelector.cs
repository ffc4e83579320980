/*
 * Picks the cell layout for each chat message in a list. Messages whose Tipo is Recebida use the
 * ReceivedMsg template, every other message uses MsgViewCell, and any item that is not a
 * MensagemMobileModel gets no template.
 */
using Xamarin.Forms;
using Weldelia.Models;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Views.ViewContent;

namespace Weldelia.Mobile.Views.Base
{
    public class ChatTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate incomingDataTemplate;
        readonly DataTemplate outgoingDataTemplate;

        public ChatTemplateSelector()
        {
            // Both templates are built once here and then reused for every item.
            incomingDataTemplate = new DataTemplate(typeof(ReceivedMsg));
            outgoingDataTemplate = new DataTemplate(typeof(MsgViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {

            var messageVm = item as MensagemMobileModel;
            if (messageVm == null)
                return null;

            return messageVm.Tipo != TipoMensagem.Recebida ? outgoingDataTemplate : incomingDataTemplate;
        }
    }
}
