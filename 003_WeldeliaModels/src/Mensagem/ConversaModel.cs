/*
 * Conversation record holding the kind, Id, title, photo, online and deleted flags, typing state
 * with the typer's name, a clear flag and the unread count. Every property keeps a private backing
 * field and writes through SetField, inherited from BaseModel, instead of assigning the field
 * directly. The local SQLite key is the auto-increment IdInterno, and ToString summarizes the main
 * fields for logs.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;
using DLToolkit.PageFactory;

namespace Weldelia.Models.Mensagem
{
    /// <summary>
    /// ConversaModel
    /// </summary>
    [DataContract]
    public class ConversaModel: BaseModel
    {
		#region Fields
		private TipoConversa _tipo;
		[DataMember]
		public TipoConversa Tipo 
		{ 
			get { return _tipo; }
			set { SetField(ref _tipo, value); }
		}
		
		/// <summary>
		/// Id is not the table key, so several stored rows may carry the same Id, and a lookup by
		/// Id can match more than one.
		/// </summary>
		private long _id;
		[DataMember]
		public long Id 
		{ 
			get { return _id; }
			set { SetField(ref _id, value); }
		}
		
		private string _titulo;
		[DataMember]
		public string Titulo 
		{ 
			get { return _titulo; }
			set { SetField(ref _titulo, value); }
		}
		
		private string _foto;
		[DataMember]
		public string Foto 
		{ 
			get { return _foto; }
			set { SetField(ref _foto, value); }
		}
		
		private bool _onLine;
		[DataMember]
		public bool OnLine 
		{ 
			get { return _onLine; }
			set { SetField(ref _onLine, value); }
		}
		
		private bool _apagado;
		[DataMember]
		public bool Apagado 
		{ 
			get { return _apagado; }
			set { SetField(ref _apagado, value); }
		}
		
		private DateTime? _dataAtualizacao;
		[DataMember]
		public DateTime? DataAtualizacao 
		{ 
			get { return _dataAtualizacao; }
			set { SetField(ref _dataAtualizacao, value); }
		}
		
		/// <summary>
		/// With PrimaryKey and AutoIncrement, SQLite assigns IdInterno when a new row is inserted.
		/// </summary>
		private int _idInterno;
		[DataMember, AutoIncrement, PrimaryKey]
		public int IdInterno 
		{ 
			get { return _idInterno; }
			set { SetField(ref _idInterno, value); }
		}
		
		/// <summary>
		/// Digitando and DigitandoNome together describe who is typing. They are separate
		/// properties, so setting one does not change the other.
		/// </summary>
		private bool _digitando;
		[DataMember]
		public bool Digitando 
		{ 
			get { return _digitando; }
			set { SetField(ref _digitando, value); }
		}
		
		private bool _limparConversa;
		[DataMember]
		public bool LimparConversa 
		{ 
			get { return _limparConversa; }
			set { SetField(ref _limparConversa , value); }
		}
		
		private string _digitandoNome;
		[DataMember]
		public string DigitandoNome 
		{ 
			get { return _digitandoNome; }
			set { SetField(ref _digitandoNome, value); }
		}
		
		/// <summary>
		/// TotalMensagensNaoLidas is a plain int with no check, so this class does not stop it from
		/// going negative.
		/// </summary>
		private int _totalMensagesNaoLidas;
		[DataMember]
		public int TotalMensagensNaoLidas 
		{ 
			get { return _totalMensagesNaoLidas; }
			set { SetField(ref _totalMensagesNaoLidas, value); }
		}
		#endregion
		#region Constructor
        /// <summary>
        /// Contructor
        /// </summary>
        public ConversaModel()
        {
			
        }
		#endregion
		
		/// <summary>
        /// ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
		{
			// Only five fields are logged, and a null Titulo prints empty, e.g. "Titulo: , OnLine:
			// True".
			return string.Format("ConversaModel: Id: {0}, Tipo: {1}, Titulo: {2}, OnLine: {3}, Apagado: {4}", Id, Tipo, Titulo, OnLine, Apagado);
		}
    }
}
