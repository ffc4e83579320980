/*
 * One user's attendance record for an event. It holds the event and user ids, an optional guest
 * count, a deletion flag, timestamps, the user's name and photo, and a Sincronizado flag. Its
 * local primary key is IdInterno, not Id.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;
using DLToolkit.PageFactory;

namespace Weldelia.Models.Evento
{
    /// <summary>
    /// EventoUsuarioModel
    /// </summary>
    [DataContract]
    public class EventoUsuarioModel
    {
        #region Properties
		/// <summary>
		/// AutoIncrement lets SQLite assign IdInterno on insert. EventoId and Id are plain columns,
		/// so the same event and user pair can appear in more than one row.
		/// </summary>
		[DataMember, PrimaryKey, AutoIncrement]
		public int IdInterno { get; set; }

		[DataMember]
		public long EventoId { get; set; }

		[DataMember]
        public long Id { get; set; }

		[DataMember]
        public int? Convidados { get; set; }

		[DataMember]
		public bool Apagado { get; set; }

		[DataMember]
		public DateTime? DataCriacao { get; set; }

		[DataMember]
        public DateTime? DataAtualizacao { get; set; }

		[DataMember]
		public string Foto { get; set; }

		[DataMember]
		public string Usuario { get; set; }

		[DataMember]
		public bool Sincronizado { get; set; }
		#endregion

		#region Constructor
        /// <summary>
        /// Construtor
        /// </summary>
        public EventoUsuarioModel()
        {
        }
		#endregion
		
		/// <summary>
        /// ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
		{
			// ToString prints Id under the label UsuarioId. A null Convidados prints as nothing,
			// e.g. "Nº Convidados:, Apagado: False".
			return string.Format("EventoUsuarioModel: EventoId:{0}, UsuarioId:{1}, Nº Convidados:{2}, Apagado: {3}", EventoId, Id, Convidados, Apagado);
		}

	}
}
