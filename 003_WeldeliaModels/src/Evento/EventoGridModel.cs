/*
 * Flat row describing an event for a grid: its name, place, city, schedule, link, confirmation and
 * guest flags, and counters. Unlike its neighbouring models it has no DataContract or DataMember
 * attributes, only the SQLite primary key on Id.
 */
using System;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Evento
{
    /// <summary>
    /// EventoGridModel
    /// </summary>
    public class EventoGridModel
    {
        #region Properties
		[PrimaryKey]
        public long Id { get; set; }
		
		public string Nome { get; set; }
		
		public string Descricao { get; set; }
		
		public DateTime Data { get; set; }
		
		public int Duracao { get; set; }
		
		public string Local { get; set; }
		
		public long CidadeId { get; set; }
		
		public string Cidade { get; set; }
		
		public string Link { get; set; }
		
		public bool Apagado { get; set; }
		
		/// <summary>
		/// DataCriacao is nullable while DataAtualizacao is not, so an unset DataCriacao stays null
		/// but an unset DataAtualizacao reads as DateTime.MinValue.
		/// </summary>
		public DateTime? DataCriacao { get; set; }
		
		public DateTime DataAtualizacao { get; set; }

        public bool PermiteConfirmacao { get; set; }

        public bool PermiteConvidados { get; set; }

        public int TotalComentarios { get; set; }

        public int TotalConfirmados { get; set; }

        /// <summary>
        /// TotalConvidados is nullable, so a null value is kept apart from a count of zero.
        /// </summary>
        public int? TotalConvidados { get; set; }

        public int TotalParticipantes { get; set; }
        #endregion
    }
}
