using System.Collections.Generic;
using Weldelia.Models.Usuario;

namespace Weldelia.Mobile.MobileServices.Interfaces
{
    /// <summary>
    /// Notified of changes to the signed-in user's profile.
    /// </summary>
    public interface IUsuarioPerfilObserver
    {
        void UpdateItem(UsuarioPerfilModel item);
    }
}
