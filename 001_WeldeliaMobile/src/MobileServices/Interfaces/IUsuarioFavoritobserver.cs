using System.Collections.Generic;
using Weldelia.Models.Usuario;

namespace Weldelia.Mobile.MobileServices.Interfaces
{
    /// <summary>
    /// Notified of changes to the favourite users.
    /// </summary>
    public interface IUsuarioFavoritobserver
    {
        void UpdateItem(UsuarioFavoritoModel item);

        void UpdateList(IList<UsuarioFavoritoModel> lista);
    }
}
