/*
 * Declares UpdateItem and UpdateList overloads for CompromissoMobileModel,
 * CompromissoUsuarioMobileModel and CompromissoAnexoMobileModel. The argument's static type picks
 * the overload, so passing a bare null needs a cast.
 */
using System.Collections.Generic;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.MobileServices.Interfaces
{
    public interface IAgendaObserver
    {
        void UpdateItem(CompromissoMobileModel item);

        void UpdateList(IList<CompromissoMobileModel> lista);

        void UpdateItem(CompromissoUsuarioMobileModel item);

        void UpdateList(IList<CompromissoUsuarioMobileModel> lista);

        void UpdateItem(CompromissoAnexoMobileModel item);

        void UpdateList(IList<CompromissoAnexoMobileModel> lista);
    }
}
