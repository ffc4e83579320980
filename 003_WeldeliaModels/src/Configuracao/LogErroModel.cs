/*
 * Data-contract row for a logged error. It carries the same fields as ErroMobileModel and adds
 * company and user names plus per-company, per-user and overall totals.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Configuracao
{
    [DataContract]
    public class LogErroModel
    {
        /// <summary>
        /// A PrimaryKey without AutoIncrement, so callers must supply Id, unlike in
        /// ErroMobileModel.
        /// </summary>
        [DataMember, PrimaryKey]
        public long Id { get; set; }

        [DataMember]
        public long EmpresaId { get; set; }

        [DataMember]
        public string Empresa { get; set; }

        [DataMember]
        public long UsuarioId { get; set; }

        [DataMember]
        public string Usuario { get; set; }

        [DataMember]
        public TipoUsuario TipoUsuario { get; set; }

        [DataMember]
        public string Aplicacao { get; set; }

        [DataMember]
        public string Metodo { get; set; }

        [DataMember]
        public string Classe { get; set; }

        [DataMember]
        public string Erro { get; set; }

        /// <summary>
        /// The three counters are plain values; nothing here computes them.
        /// </summary>
        [DataMember]
        public int TotalErrosEmpresa { get; set; }

        [DataMember]
        public int TotalErrosUsuario { get; set; }

        [DataMember]
        public DateTime Data { get; set; }

        [DataMember]
        public int Total { get; set; }
    }
}
