/*
 * Serializable group status stored in a SQLite table keyed by Id. It holds active and blocked
 * flags with their messages, media, leave and GPS flags, an expiry time and the member count.
 * ToString lists every field for logging.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Grupo
{
    /// <summary>
    /// GrupoStatusModel
    /// </summary>
    [DataContract]
    public class GrupoStatusModel
    {
		[PrimaryKey, DataMember]
        public long Id { get; set; }
		
		[DataMember]
        public bool Ativo { get; set; }
		
		[DataMember]
        public string Mensagem { get; set; }
		
		[DataMember]
        public bool Bloqueado { get; set; }

        [DataMember]
        public string MensagemBloqueio { get; set; }

        [DataMember]
        public bool PermiteMidia { get; set; }

        [DataMember]
        public bool PermiteSair { get; set; }

        [DataMember]
        public bool MonitoraGps { get; set; }

        /// <summary>
        /// DataExpiracao is non-nullable, so a status with no expiry set reads as
        /// DateTime.MinValue, which compares earlier than any real time.
        /// </summary>
        [DataMember]
        public DateTime DataExpiracao { get; set; }

        [DataMember]
        public int TotalDeMembros { get; set; }

		/// <summary>
        /// ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // All ten properties appear in declaration order. Null messages print as empty text,
            // e.g. "Mensagem: , Ativo: True".
            return string.Format("GrupoStatusModel: Id: {0}, Mensagem: {1}, Ativo: {2}, Bloqueado: {3}, MensagemBloqueio: {4}, PermiteMidia: {5}, PermiteSair: {6}, MonitoraGps: {7}, DataExpiracao: {8}, TotalDeMembros: {9}",
			                     Id, Mensagem, Ativo, Bloqueado, MensagemBloqueio, PermiteMidia, PermiteSair, MonitoraGps, DataExpiracao, TotalDeMembros);
        }
    }
}
