using System.Collections.Generic;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.MobileServices.Interfaces
{
    /// <summary>
    /// Notified of changes to conversations and their messages.
    /// </summary>
    public interface IMensagemObserver
    {
        void UpdateItem(ConversaMobileModel item);

        void UpdateList(IList<ConversaMobileModel> lista);

        void UpdateItem(MensagemMobileModel item);

        void UpdateList(IList<MensagemMobileModel> lista);
    }
}
