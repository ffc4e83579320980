using System.Collections.Generic;
using Weldelia.Models.Usuario;

namespace Weldelia.Mobile.MobileServices.Interfaces
{
    /// <summary>
    /// Notified of changes to the blocked users.
    /// </summary>
    public interface IUsuarioBloqueioObserver
    {
        void UpdateItem(UsuarioBloqueioModel item);

        void UpdateList(IList<UsuarioBloqueioModel> lista);
    }
}
