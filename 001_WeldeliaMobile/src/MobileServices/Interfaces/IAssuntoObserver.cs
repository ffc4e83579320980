/*
 * Declares an observer that receives only whole lists of AtendimentoAssuntoModel.
 */
using System.Collections.Generic;
using Weldelia.Models.Configuracao;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.MobileServices.Interfaces
{   
    public interface IAssuntoObserver
    {
        void UpdateList(IList<AtendimentoAssuntoModel> lista);
    }
}
