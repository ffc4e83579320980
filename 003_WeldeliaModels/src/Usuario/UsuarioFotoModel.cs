/*
 * Carries two photo strings, Foto and FotoMobile, for serialization; both are null until set.
 */
namespace Weldelia.Models.Usuario
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class UsuarioFotoModel
    {
        #region "Atributos"
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Foto { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FotoMobile { get; set; }
        #endregion
    }
}
