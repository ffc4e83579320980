/*
 * Holds one comment on an event: the event and user ids, the author's name and photo, the text, a
 * deletion flag and creation and update times. DataMember marks each property for serialization,
 * and the SQLite attributes map the class to a local table keyed by Id.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;
using DLToolkit.PageFactory;

namespace Weldelia.Models.Evento
{
    /// <summary>
    /// EventoComentarioModel
    /// </summary>
    [DataContract]
    public class EventoComentarioModel
    {
        #region Properties
		/// <summary>
		/// Id is the SQLite primary key, so two stored comments cannot share an Id.
		/// </summary>
		[DataMember, PrimaryKey]
        public long Id { get; set; }

		[DataMember]
		public long EventoId { get; set; }

		[DataMember]
		public long UsuarioId { get; set; }

		[DataMember]
		public string Usuario { get; set; }

		[DataMember]
		public string Foto { get; set; }

		[DataMember]
		public string Texto { get; set; }

		[DataMember]
        public bool Apagado { get; set; }
		
		[DataMember]
        public DateTime DataCriacao { get; set; }

		[DataMember]
        public DateTime DataAtualizacao { get; set; }
		#endregion

		#region Constructor
        /// <summary>
        /// Construtor
        /// </summary>
        public EventoComentarioModel()
        {
        }
		#endregion
		
		/// <summary>
        /// ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
		{
			// string.Format renders a null Texto as an empty string, so a comment with no text
			// logs as "Comentário: " with nothing after it.
			return string.Format("EventoComentarioModel: UsuarioId: {0}, EventoId: {1}, Comentário: {2}", UsuarioId, EventoId, Texto);
		}

	}
}
