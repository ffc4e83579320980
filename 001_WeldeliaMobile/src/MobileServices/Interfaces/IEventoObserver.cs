using System.Collections.Generic;
using Weldelia.Models.Evento;

namespace Weldelia.Mobile.MobileServices.Interfaces
{
    /// <summary>
    /// Notified of changes to events, their comments and who confirmed.
    /// </summary>
    public interface IEventoObserver
    {
        void UpdateItem(EventoMobileModel item);

        void UpdateList(IList<EventoMobileModel> lista);

        void UpdateList(IList<EventoComentarioModel> lista);

        void UpdateList(IList<EventoUsuarioModel> lista);
    }
}
