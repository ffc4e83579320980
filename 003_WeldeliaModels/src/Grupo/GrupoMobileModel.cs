/*
 * Serializable group settings stored in a local SQLite table keyed by Id. It holds the name,
 * description and welcome message, the TipoGrupo kind, optional category and period ids with their
 * names, a member limit, permission and GPS flags, and the last update time.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;
using DLToolkit.PageFactory;

namespace Weldelia.Models.Grupo
{
    /// <summary>
    /// GrupoMobileModel
    /// </summary>
    [DataContract]
    public class GrupoMobileModel
    {
        #region Fields
		[DataMember, PrimaryKey]
        public long Id { get; set; }
		
		[DataMember]
		public string Nome { get; set; }

		[DataMember]
		public string Descricao { get; set; }

		[DataMember]
		public string MensagemBoasVindas { get; set; }

		[DataMember]
		public TipoGrupo TipoGrupo { get; set; }

		/// <summary>
		/// CategoriaId and PeriodoId are nullable, and a null id means none is set. The matching
		/// name properties are separate strings and are not derived from the ids here.
		/// </summary>
		[DataMember]
		public long? CategoriaId { get; set; }

		[DataMember]
		public string CategoriaNome { get; set; }

		[DataMember]
		public int MaximoUsuarios { get; set; }

		[DataMember]
		public bool PermiteSair { get; set; }

		[DataMember]
		public bool PermiteMidia { get; set; }

		[DataMember]
		public bool PermitePublicacao { get; set; }

        [DataMember]
        public bool PermitirChat { get; set; }

        [DataMember]
        public bool ExigeConfirmacao { get; set; }

        [DataMember]
        public bool GPS { get; set; }

        [DataMember]
        public long? PeriodoId { get; set; }

        [DataMember]
        public string PeriodoNome { get; set; }

        [DataMember]
        public bool TodosDias { get; set; }

		/// <summary>
		/// DataAtualizacao is not nullable, so an unset value reads as DateTime.MinValue rather
		/// than null.
		/// </summary>
		[DataMember]
		public DateTime DataAtualizacao { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Construtor
        /// </summary>
        public GrupoMobileModel()
        {
        }
		#endregion
    }
}
