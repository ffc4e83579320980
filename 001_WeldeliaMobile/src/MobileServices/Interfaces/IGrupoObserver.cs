using System.Collections.Generic;
using Weldelia.Models.Grupo;

namespace Weldelia.Mobile.MobileServices.Interfaces
{
    /// <summary>
    /// Notified of changes to a group's status.
    /// </summary>
    public interface IGrupoObserver
    {
        void UpdateItem(GrupoStatusModel item);

        void UpdateList(IList<GrupoStatusModel> lista);
    }
}
