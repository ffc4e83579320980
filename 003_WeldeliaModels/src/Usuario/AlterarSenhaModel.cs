/*
 * Carries two strings, SenhaAntiga and SenhaNova, as a data-contract payload, with no base type
 * and no change tracking.
 */
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Usuario
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class AlterarSenhaModel
    {
        #region "Atributos"
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SenhaAntiga { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SenhaNova { get; set; }
        #endregion
    }
}
