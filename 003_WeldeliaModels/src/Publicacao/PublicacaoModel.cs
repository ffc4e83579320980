/*
 * Models one publication for the mobile app, serialized as a data contract and stored in SQLite
 * with Id as primary key. Every property keeps its value in a private field and writes it through
 * SetField inherited from BaseModel, so all assignments go through one shared path. Anexo and
 * MeuStatus hold the linked attachment and the current user's status; they travel in serialized
 * data but are not table columns, so after a local load only AnexoId remains and both objects must
 * be filled again.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Publicacao
{
    [DataContract( Name = "PublicacaoModel" )]
    public class PublicacaoModel : BaseModel
    {
        #region Atributos de Classe

        /// <summary>
        /// Backing fields: change them only through the matching property, since a direct write
        /// bypasses SetField.
        /// </summary>
        private long _id;
        private long? _anexoId;
        private string _texto;
        private ExibicaoTexto _exibicaoTexto;
        private bool _permiteComentario;
        private bool _permiteGostar;
        private bool _permiteNaoGostar;
        /// <summary>
        /// Non-nullable DateTime fields hold DateTime.MinValue until assigned.
        /// </summary>
        private DateTime _dataPublicacao;
        private bool _apagado;
        private TipoAcao _tipoAcao;
        private bool _tipoPublicacao;
        private string _acao;
        private DateTime _dataAtualizacao;
        private bool _destaque;
        private int? _destaqueOrdem;
        private int _totalComentarios;
        private int _totalGostei;
        private int _totalNaoGostei;
        private bool _novo;
        private AnexoModel _anexo;
        private PublicacaoUsuarioModel _meuStatus;

        #endregion

        [PrimaryKey]
        [DataMember]
        public long Id
        {
            get { return _id; }
            set { SetField( ref _id, value ); }
        }

        /// <summary>
        /// Null means no attachment id is stored; the Anexo object itself is never persisted in the
        /// table.
        /// </summary>
        [DataMember]
        public long? AnexoId
        {
            get { return _anexoId; }
            set { SetField( ref _anexoId, value ); }
        }

        [DataMember]
        public string Texto
        {
            get { return _texto; }
            set { SetField( ref _texto, value ); }
        }

        [DataMember]
        public ExibicaoTexto ExibicaoTexto
        {
            get { return _exibicaoTexto; }
            set { SetField( ref _exibicaoTexto, value ); }
        }

        [DataMember]
        public bool PermiteComentario
        {
            get { return _permiteComentario; }
            set { SetField( ref _permiteComentario, value ); }
        }

        [DataMember]
        public bool PermiteGostar
        {
            get { return _permiteGostar; }
            set { SetField( ref _permiteGostar, value ); }
        }

        [DataMember]
        public bool PermiteNaoGostar
        {
            get { return _permiteNaoGostar; }
            set { SetField( ref _permiteNaoGostar, value ); }
        }

        [DataMember]
        public DateTime DataPublicacao
        {
            get { return _dataPublicacao; }
            set { SetField( ref _dataPublicacao, value ); }
        }

        [DataMember]
        public bool Apagado
        {
            get { return _apagado; }
            set { SetField( ref _apagado, value ); }
        }

        [DataMember]
        public TipoAcao TipoAcao
        {
            get { return _tipoAcao; }
            set { SetField( ref _tipoAcao, value ); }
        }

        [DataMember]
        public bool TipoPublicacao
        {
            get { return _tipoPublicacao; }
            set { SetField( ref _tipoPublicacao, value ); }
        }

        [DataMember]
        public string Acao
        {
            get { return _acao; }
            set { SetField( ref _acao, value ); }
        }

        [DataMember]
        public DateTime DataAtualizacao
        {
            get { return _dataAtualizacao; }
            set { SetField( ref _dataAtualizacao, value ); }
        }

        [DataMember]
        public bool Destaque
        {
            get { return _destaque; }
            set { SetField( ref _destaque, value ); }
        }

        /// <summary>
        /// Nullable position among highlighted items; null when no order is given, and nothing here
        /// ties it to the Destaque flag.
        /// </summary>
        [DataMember]
        public int? DestaqueOrdem
        {
            get { return _destaqueOrdem; }
            set { SetField( ref _destaqueOrdem, value ); }
        }

        /// <summary>
        /// Counter totals are plain values set by callers; nothing here recomputes them from
        /// comments or reactions.
        /// </summary>
        [DataMember]
        public int TotalComentarios
        {
            get { return _totalComentarios; }
            set { SetField( ref _totalComentarios, value ); }
        }

        [DataMember]
        public int TotalGostei
        {
            get { return _totalGostei; }
            set { SetField( ref _totalGostei, value ); }
        }

        [DataMember]
        public int TotalNaoGostei
        {
            get { return _totalNaoGostei; }
            set { SetField( ref _totalNaoGostei, value ); }
        }

        [DataMember]
        public bool Novo
        {
            get { return _novo; }
            set { SetField( ref _novo, value ); }
        }

        /// <summary>
        /// [Ignore] excludes the attachment from the SQLite table while [DataMember] still
        /// serializes it.
        /// </summary>
        [Ignore]
        [DataMember]
        public AnexoModel Anexo
        {
            get { return _anexo; }
            set { SetField( ref _anexo, value ); }
        }

        /// <summary>
        /// Same rule as Anexo: serialized with the publication but not saved as a column.
        /// </summary>
        [Ignore]
        [DataMember]
        public PublicacaoUsuarioModel MeuStatus
        {
            get { return _meuStatus; }
            set { SetField( ref _meuStatus, value ); }
        }

        /// <summary>
        /// Texto is cut to at most 30 characters; a null Texto is shown empty.
        /// </summary>
        public override string ToString()
        {
            // Math.Min guards Substring: a 45-character Texto prints its first 30 characters and a
            // 12-character one prints whole, while Substring(0, 30) alone would throw on short
            // text. Anexo and MeuStatus are not printed.
            return
                string.Format(
                    "PublicacaoModel: Id: {0}, AnexoId: {1}, Texto: {2}, ExibicaoTexto: {3}, PermiteComentario: {4}, PermiteGostar: {5}, PermiteNaoGostar: {6}, DataPublicacao: {7}, TipoPublicacao: {8}, TipoAcao: {9}, Acao: {10}, Destaque: {11}, DestaqueOrdem: {12}, TotalComentarios: {13}, TotalGostei: {14}, TotalNaoGostei: {15}, Novo: {16}, Apagado: {17}, DataAtualizacao: {18}",
                    Id, AnexoId, Texto == null ? string.Empty : Texto.Substring(0, Math.Min(30, Texto.Length)), ExibicaoTexto, PermiteComentario, PermiteGostar, PermiteNaoGostar, DataPublicacao, TipoPublicacao, TipoAcao, Acao, Destaque, DestaqueOrdem, TotalComentarios, TotalGostei, TotalNaoGostei, Novo, Apagado, DataAtualizacao );
        }
    }
}
