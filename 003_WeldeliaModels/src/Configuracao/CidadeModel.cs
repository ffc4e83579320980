/*
 * Data contract for a city carrying its id, its name, an EstadoId and an Estado string; it has no
 * SQLite mapping.
 */
using System.Runtime.Serialization;

namespace Weldelia.Models.Configuracao
{
    [DataContract]
    public class CidadeModel
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public long EstadoId { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public string Estado { get; set; }
    }
}
