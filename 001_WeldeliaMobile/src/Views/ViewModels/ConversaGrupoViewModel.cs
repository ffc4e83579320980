/*
 * Conversation screen that shows only group conversations and reuses all the behaviour of
 * ConversaViewModel, with its own title and icon.
 */
using System.Text;
using Weldelia.Mobile.Helpers;
using Weldelia.Models;

namespace Weldelia.Mobile.Views.ViewModels
{
    public class ConversaGrupoViewModel : ConversaViewModel
    {
        public ConversaGrupoViewModel()
            : base(TipoConversa.Grupo)
        {
            Titulo = FormatHelper.GetString("Grupos");
            Icone = "menu_grupo";
        }
    }
}
