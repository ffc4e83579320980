/*
 * Carries the sign-in request as a data-contract object: credentials, a namespace string, device
 * details, version and culture, all as serializable auto-properties.
 */
namespace Weldelia.Models
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class LoginModel
    {
        #region "Construtor"
        /// <summary>
        /// Sets only Email, Senha and Namespace; the other six properties keep their defaults (null
        /// strings, false LoginAutomatico, 0 DeviceOS) until the caller fills them.
        /// </summary>
        public LoginModel(string email, string senha, string empresaNamespace)
        {
            this.Email = email;
            this.Senha = senha;
            this.Namespace = empresaNamespace;
        }

        /// <summary>
        /// Leaves every property at its default value.
        /// </summary>
        public LoginModel() { }
        #endregion

        #region "Atributos"

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Senha { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Namespace { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool LoginAutomatico { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceToken { get; set; }

        /// <summary>
        /// A plain int, so any value is accepted; no range is checked here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DeviceOS { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Versao { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CultureInfo { get; set; }
        #endregion
    }
}
