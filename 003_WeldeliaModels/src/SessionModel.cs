/*
 * Holds session data: a Token string, long UserId and EmpresaId, and Versao and CultureInfo
 * strings, all serialized. CultureInfo here is a plain string, not a System.Globalization object.
 */
namespace Weldelia.Models
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class SessionModel
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Token { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long UserId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long EmpresaId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Versao { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CultureInfo { get; set; }
    }
}
