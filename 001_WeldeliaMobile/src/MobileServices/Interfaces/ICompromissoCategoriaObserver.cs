using System.Collections.Generic;
using Weldelia.Mobile.MobileModels;

namespace Weldelia.Mobile.MobileServices.Interfaces
{
    /// <summary>
    /// Notified of changes to the appointment categories.
    /// </summary>
    public interface ICompromissoCategoriaObserver
    {
        void UpdateList(IList<CompromissoCategoriaMobileModel> lista);
    }
}
