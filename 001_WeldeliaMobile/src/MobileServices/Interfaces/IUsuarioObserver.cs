using System.Collections.Generic;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.MobileServices.Interfaces
{
    /// <summary>
    /// Notified of changes to other users.
    /// </summary>
    public interface IUsuarioObserver
    {
        void UpdateItem(UsuarioMobileModel item);

        void UpdateList(IList<UsuarioMobileModel> lista);
    }
}
