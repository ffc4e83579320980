/*
 * Gathers sign-up data into one data-contract object: identity strings, Senha, device fields,
 * LoginAutomatico, version, culture and a list of extra fields. Only CamposAdicionais gets any
 * setup logic.
 */
using System.Collections.Generic;

namespace Weldelia.Models.Usuario
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class UsuarioCadastroModel
    {
        #region "Construtor"
        /// <summary>
        /// Starts CamposAdicionais as an empty List, so code filling a new instance can call Add
        /// without a null check. Assigning null to the property later removes that guarantee.
        /// </summary>
        public UsuarioCadastroModel()
        {
            this.CamposAdicionais = new List<CampoAdicional.CampoAdicionalUsuarioModel>();
        }
        #endregion

        #region "Atributos"
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Nome { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Apelido { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Telefone { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Senha { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceModel { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceToken { get; set; }

        /// <summary>
        /// A plain int, with no range check on the value.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DeviceOS { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool LoginAutomatico { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Versao { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CultureInfo { get; set; }

        /// <summary>
        /// Ignore keeps the list out of any SQLite.Net table mapping, while DataMember still
        /// includes it in serialization.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [SQLite.Net.Attributes.Ignore]
        public List<CampoAdicional.CampoAdicionalUsuarioModel> CamposAdicionais { get; set; }
        #endregion
    }
}
