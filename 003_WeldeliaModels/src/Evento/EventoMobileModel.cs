/*
 * Serializable event record that combines the event's details, its confirmation and guest rules,
 * its comment and confirmation counters, optional coordinates and a nested EventoUsuarioModel.
 * Every property is a DataMember, and every property except MeuStatus is also a column of a local
 * SQLite table keyed by Id.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;
using DLToolkit.PageFactory;

namespace Weldelia.Models.Evento
{
    /// <summary>
    /// EventoMobileModel
    /// </summary>
    [DataContract]
    public class EventoMobileModel
    {
        #region Properties
		[DataMember, PrimaryKey]
        public long Id { get; set; }

		[DataMember]
        public string Nome { get; set; }
		
		[DataMember]
        public string Descricao { get; set; }
		
		[DataMember]
        public DateTime Data { get; set; }

		[DataMember]
        public int Duracao { get; set; }
		
		[DataMember]
        public string Local { get; set; }

		[DataMember]
        public long CidadeId { get; set; }
		
		[DataMember]
        public string Cidade { get; set; }
		
		[DataMember]
        public string Link { get; set; }

		[DataMember]
        public bool PermiteConfirmacao { get; set; }

		[DataMember]
        public bool PermiteConvidados { get; set; }

		[DataMember]
        public int TotalComentarios { get; set; }

		[DataMember]
        public int TotalConfirmados { get; set; }

		[DataMember]
        public int? TotalConvidados { get; set; }

		[DataMember]
        public bool Apagado { get; set; }
		
		[DataMember]
        public DateTime DataAtualizacao { get; set; }

		[DataMember]
        public bool Confirmado { get; set; }

		/// <summary>
		/// Ignore keeps the nested EventoUsuarioModel out of the SQLite table. It still travels in
		/// serialized data, but nothing here fills it when an event is read from the local store,
		/// so it stays null there.
		/// </summary>
		[DataMember, Ignore]
        public EventoUsuarioModel MeuStatus { get; set; }

		/// <summary>
		/// Latitude and Longitude are nullable, so an event without a location holds null rather
		/// than 0,0, which is a real point.
		/// </summary>
		[DataMember]
		public double? Latitude { get; set; }

		[DataMember]
		public double? Longitude { get; set; }
        #endregion

		/// <summary>
        /// Construtor
        /// </summary>
        public EventoMobileModel()
        {
        }
    }
}
