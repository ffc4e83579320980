/*
 * Data-contract entity for an AtendimentoAssunto with a name, a deleted flag and an update time,
 * keyed by Id in SQLite.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Configuracao
{
    [DataContract]
    public class AtendimentoAssuntoModel
    {
        [PrimaryKey,DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public bool Apagado { get; set; }

        [DataMember]
        public DateTime DataAtualizacao { get; set; }

        public override string ToString()
        {
            // Returns only Nome, which may be null.
            return Nome;
        }
    }
}
