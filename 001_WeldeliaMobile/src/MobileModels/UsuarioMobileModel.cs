using SQLite.Net.Attributes;
using Weldelia.Models.Usuario;

namespace Weldelia.Mobile.MobileModels
{
    /// <summary>
    /// Another user as the app lists and stores it; FonteUsuario names the list it came from and
    /// is not stored.
    /// </summary>
    public class UsuarioMobileModel : UsuarioModel
    {
        [Ignore]
        public string FonteUsuario { get; set; }
    }
}
