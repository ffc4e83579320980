/*
 * Carries an Email string and a long EmpresaId as a data-contract payload; EmpresaId reads 0 when
 * unset.
 */
namespace Weldelia.Models
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class RecuperarSenhaModel
    {
        #region "Atributos"
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long EmpresaId { get; set; }
        #endregion
    }
}
