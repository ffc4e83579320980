/*
 * Declares an observer that receives either one AtendimentoMobileModel or a list of them.
 */
using System.Collections.Generic;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.MobileServices.Interfaces
{  
    public interface IAtendimentoObserver
    {
        void UpdateItem(AtendimentoMobileModel item);

        void UpdateList(IList<AtendimentoMobileModel> lista);
    }
}
