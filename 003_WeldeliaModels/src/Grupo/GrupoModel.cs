/*
 * Full serializable description of a group. It holds identity, photo, kind, category name, a GPS
 * flag and position, company and owner ids, activity counters, a block flag, the last message
 * time, a Usuarios string and dates. Unlike GrupoMobileModel it has no SQLite attributes, so
 * nothing here maps it to a local table.
 */
using System;
using System.Runtime.Serialization;

namespace Weldelia.Models.Grupo
{
    /// <summary>
    /// GrupoModel
    /// </summary>
    [DataContract]
    public class GrupoModel
    {
        #region Fields
		[DataMember]
        public long Id { get; set; }
		
		[DataMember]
        public string Nome { get; set; }
		
		[DataMember]
        public string Descricao { get; set; }
		
		[DataMember]
        public string Foto { get; set; }
		
		[DataMember]
        public TipoGrupo TipoGrupo { get; set; }

		[DataMember]
        public string NomeCategoria { get; set; }
		
		[DataMember]
        public bool GPS { get; set; }
		
		/// <summary>
		/// Latitude and Longitude are nullable, so a group without a position holds null rather
		/// than 0,0. GPS is a separate flag, and nothing in this class ties the two together.
		/// </summary>
		[DataMember]
        public double? Latitude { get; set; }

		[DataMember]
		public double? Longitude { get; set; }
		
		[DataMember]
        public long? EmpresaId { get; set; }
		
		[DataMember]
        public long ResponsavelId { get; set; }

		/// <summary>
		/// The counters are long values set from outside. This class neither computes them nor
		/// checks that the online, pending and active totals fit within TotalUsuarios.
		/// </summary>
		[DataMember]
        public long TotalUsuarios { get; set; }
		
		[DataMember]
        public long TotalUsuariosOnline { get; set; }
		
		[DataMember]
        public long TotalUsuariosPendentes { get; set; }

		[DataMember]
        public long TotalUsuariosAtivos { get; set; }
		
		[DataMember]
        public long TotalPublicacoes { get; set; }
		
		[DataMember]
        public long TotalMidias { get; set; }
		
		[DataMember]
        public long TotalMensagens { get; set; }

		[DataMember]
        public bool Bloqueado { get; set; }
		
		[DataMember]
        public DateTime? DataUltimaMensagem { get; set; }
		
		[DataMember]
        public string Usuarios { get; set; }

		/// <summary>
		/// Both dates are nullable here, while GrupoMobileModel uses a non-nullable
		/// DataAtualizacao, so copying between them needs a choice for null.
		/// </summary>
		[DataMember]
        public DateTime? DataAtualizacao { get; set; }
		
		[DataMember]
        public DateTime? DataCriacao { get; set; }
        #endregion
		#region Contructor
        /// <summary>
        /// Construtor
        /// </summary>
        public GrupoModel()
        {
        }
		#endregion
	}
}
