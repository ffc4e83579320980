using System.Collections.Generic;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.MobileServices.Interfaces
{
    /// <summary>
    /// Notified of changes to publications.
    /// </summary>
    public interface IPublicacaoObserver
    {
        void UpdateItem(PublicacaoMobileModel item);

        void UpdateList(IList<PublicacaoMobileModel> lista);
    }
}
