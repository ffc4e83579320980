using System.Runtime.Serialization;

namespace Weldelia.Models.Configuracao
{
    /// <summary>
    /// State record; Sigla holds its short code.
    /// </summary>
    [DataContract]
    public class EstadoModel
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Sigla { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public string Pais { get; set; }
    }
}
