/*
 * A single message stored in a SQLite table keyed by Id. It carries sender, attachment and
 * attendance ids, the message and conversation kinds, the text, two TipoMensagemStatus values,
 * dates, a preformatted date string, a photo, a path and an optional AnexoModel. Every property
 * writes through SetField from BaseModel on a private field. The attachment object is serialized
 * but not stored as a column, and MensagemAnexoModel derives from this class.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;
using DLToolkit.PageFactory;

namespace Weldelia.Models.Mensagem
{
    /// <summary>
    /// MensagemModel
    /// </summary>
    [DataContract]
    public class MensagemModel: BaseModel
    {
		#region Fields
		/// <summary>
		/// Unlike ConversaModel, the key here is Id itself, so two stored messages cannot share an
		/// Id.
		/// </summary>
		private long _id;
		[DataMember, PrimaryKey]
		public long Id 
		{ 
			get { return _id; }
			set { SetField(ref _id, value); }
		}
		
		/// <summary>
		/// RemetenteId, AnexoId and AtendimentoId are nullable, and null means that id is not set
		/// for the message.
		/// </summary>
		private long? _remetenteId;
		[DataMember]
		public long? RemetenteId 
		{ 
			get { return _remetenteId; }
			set { SetField(ref _remetenteId, value); }
		}
		
		private long? _anexoId;
		[DataMember]
		public long? AnexoId 
		{ 
			get { return _anexoId; }
			set { SetField(ref _anexoId, value); }
		}
		
		private long? _atendimentoId;
		[DataMember]
		public long? AtendimentoId 
		{ 
			get { return _atendimentoId; }
			set { SetField(ref _atendimentoId, value); }
		}
		
		private string _remetente;
		[DataMember]
		public string Remetente 
		{ 
			get { return _remetente; }
			set { SetField(ref _remetente, value); }
		}
		
		/// <summary>
		/// IdInterno here is an ordinary long column with no key or AutoIncrement attribute, so
		/// nothing in this class assigns it.
		/// </summary>
		private long _idInterno;
		[DataMember]
		public long IdInterno 
		{ 
			get { return _idInterno; }
			set { SetField(ref _idInterno, value); }
		}
		
		private TipoMensagem _tipo;
		[DataMember]
		public TipoMensagem Tipo 
		{ 
			get { return _tipo; }
			set { SetField(ref _tipo, value); }
		}
		
		private long _conversaId;
		[DataMember]
		public long ConversaId 
		{ 
			get { return _conversaId; }
			set { SetField(ref _conversaId, value); }
		}
		
		private TipoConversa _tipoConversa;
		[DataMember]
		public TipoConversa TipoConversa 
		{ 
			get { return _tipoConversa; }
			set { SetField(ref _tipoConversa, value); }
		}
		
		private string _texto;
		[DataMember]
		public string Texto 
		{ 
			get { return _texto; }
			set { SetField(ref _texto, value); }
		}
		
		private TipoMensagemStatus _meuStatus;
		[DataMember]
		public TipoMensagemStatus MeuStatus 
		{ 
			get { return _meuStatus; }
			set { SetField(ref _meuStatus, value); }
		}
		
		private TipoMensagemStatus _usuarioStatus;
		[DataMember]
		public TipoMensagemStatus UsuarioStatus 
		{ 
			get { return _usuarioStatus; }
			set { SetField(ref _usuarioStatus, value); }
		}
		
		private DateTime? _dataAtualizacao;
		[DataMember]
		public DateTime? DataAtualizacao 
		{ 
			get { return _dataAtualizacao; }
			set { SetField(ref _dataAtualizacao, value); }
		}
		
		private DateTime? _dataCriacao;
		[DataMember]
		public DateTime? DataCriacao 
		{ 
			get { return _dataCriacao; }
			set { SetField(ref _dataCriacao, value); }
		}
		
		/// <summary>
		/// DataFormatada is stored and serialized exactly as given. It is not recomputed when
		/// DataCriacao or DataAtualizacao change.
		/// </summary>
		private string _dataFormatada;
		[DataMember]
		public string DataFormatada 
		{ 
			get { return _dataFormatada; }
			set { SetField(ref _dataFormatada, value); }
		}
		
		private string _foto;
		[DataMember]
		public string Foto 
		{ 
			get { return _foto; }
			set { SetField(ref _foto, value); }
		}
		
		private string _path;
		[DataMember]
		public string Path 
		{ 
			get { return _path; }
			set { SetField(ref _path, value); }
		}
		
		/// <summary>
		/// Ignore keeps Anexo out of the SQLite table, so a message read back from the local store
		/// links to its attachment only through AnexoId. This constructor leaves Anexo null, while
		/// MensagemAnexoModel creates one.
		/// </summary>
		private AnexoModel _anexo;
		[DataMember, Ignore]
		public AnexoModel Anexo 
		{ 
			get { return _anexo; }
			set { SetField(ref _anexo, value); }
		}
        #endregion
		/// <summary>
        /// Contructor
        /// </summary>
        public MensagemModel()
        {
			
        }

		/// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
		{
			// Eleven values are logged, and nullable ones print empty when unset, e.g. a message
			// without an attachment shows "AnexoId: ,".
			return string.Format("MensagemModel: Id: {0}, RemetenteId: {1}, ConversaId: {2}, AtendimentoId: {3}, AnexoId: {4}, Tipo: {5}, TipoConversa: {6}, Texto: {7}, MeuStatus: {8}, UsuarioStatus: {9}, DataAtualizacao: {10}", Id, RemetenteId, ConversaId, AtendimentoId, AnexoId, Tipo, TipoConversa, Texto, MeuStatus, UsuarioStatus, DataAtualizacao);
        }
    }
}
