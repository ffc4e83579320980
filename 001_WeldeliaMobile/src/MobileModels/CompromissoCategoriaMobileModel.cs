/*
 * Makes a category display as its Nome wherever its ToString is used.
 */
using Weldelia.Models.Agenda;

namespace Weldelia.Mobile.MobileModels
{
    public class CompromissoCategoriaMobileModel : CompromissoCategoriaModel
    {
        public override string ToString()
        {
            return Nome;
        }
    }
}
