/*
 * Data contract reporting connectivity: flags for internet and for the server, the TipoInternet
 * and TipoProtocolo, and an optional Velocidade.
 */
using System.Runtime.Serialization;

namespace Weldelia.Models.Configuracao
{
    [DataContract]
    public class ConexaoStatus
    {
        [DataMember]
        public bool Internet { get; set; }

        [DataMember]
        public bool Servidor { get; set; }

        [DataMember]
        public TipoInternet TipoInternet { get; set; }

        [DataMember]
        public TipoProtocolo TipoProtocolo { get; set; }

        [DataMember]
        public decimal? Velocidade { get; set; }
    }
}
