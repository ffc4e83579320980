/*
 * Data-contract row for one error record: company, user, TipoUsuario, application, method, class,
 * error text and time.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Configuracao
{
    [DataContract]
    public class ErroMobileModel
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign Id on insert, so new records can leave it at 0.
        /// </summary>
        [DataMember, PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [DataMember]
        public long EmpresaId { get; set; }

        [DataMember]
        public long UsuarioId { get; set; }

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

        [DataMember]
        public DateTime Data { get; set; }
    }
}
